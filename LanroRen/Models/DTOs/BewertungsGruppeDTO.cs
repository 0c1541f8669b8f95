/*
 * Carries one BewertungsGruppe's ID, label and short number through the shared DTO interface.
 */
namespace LanroRen.Models.DTOs
{
    using QSShared.Models.iOsDTOs;

    public class BewertungsGruppeDTO: IBewertungsGruppeDTO
    {
        public int ID { get; set; }

        public string Bezeichnung { get; set; }

        public short Nummer { get; set; }
    }
}
