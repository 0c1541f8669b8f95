/*
 * A plain data class of settable string properties describing an address. Its parameterless
 * constructor lets it be created empty and then filled field by field.
 */
namespace LanroRen.Utilites.ReverseGeocode
{
    public class Addresse
    {
        public Addresse()
        {
        }

        public string Name { get; set; }

        public string Anschrift1 { get; set; }

        public string Address2 { get; set; }

        public string Street { get; set; }

        public string Province { get; set; }

        public string Ort { get; set; }

        public string PLZ { get; set; }

        public string Country { get; set; }
    }
}
