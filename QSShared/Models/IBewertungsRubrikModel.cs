/*
 * Declares a BewertungsRubrik record tied to both a MasterCatalogId and a BewertungsGruppeID, with
 * a Bezeichnung and a short Nummer.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IBewertungsRubrikModel : IModel
    {
        int ID { get; set; }
        int MasterCatalogId { get; set; }
        int BewertungsGruppeID { get; set; }
        string Bezeichnung { get; set; }
        short Nummer { get; set; }
    }
}
