/*
 * Carries a BewertungsRubrik's ID, label and number; BewertungsGruppeID links it to a
 * BewertungsGruppeDTO by ID only.
 */
namespace LanroRen.Models.DTOs
{
    using QSShared.Models.iOsDTOs;

    public class BewertungsRubrikDTO : IBewertungsRubrikDTO
    {
        public int ID { get; set; }

        public int BewertungsGruppeID { get; set; }

        public string Bezeichnung { get; set; }

        public short Nummer { get; set; }
    }
}
