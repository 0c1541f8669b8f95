/*
 * Declares a catalog entry for each Auftraggeber, BaustellenArt and criterion, with an optional
 * EskalationsStufeID, an AuslegungsBeschreibung text and optional decimal Punkte.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IKriterienKatalogModel : IModel
    {
        int ID { get; set; }
        int AuftraggeberID { get; set; }
        int BaustellenArtID { get; set; }
        int BewertungsKriteriumID { get; set; }
        int? EskalationsStufeID { get; set; }
        string AuslegungsBeschreibung { get; set; }
        decimal? Punkte { get; set; }
    }
}
