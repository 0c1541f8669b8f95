/*
 * Matches IBewertungsRubrikModel without inheriting IModel and without a MasterCatalogId.
 */
namespace QSShared.Models.iOsDTOs
{
    public interface IBewertungsRubrikDTO
    {
        int ID { get; set; }
        int BewertungsGruppeID { get; set; }
        string Bezeichnung { get; set; }
        short Nummer { get; set; }
    }
}
