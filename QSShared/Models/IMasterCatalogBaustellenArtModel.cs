/*
 * Flat row of one BaustellenartID under a MasterCatalogId, with its names and a Culture string; it
 * has no ID.
 */
namespace QSShared.Models
{
    public interface IMasterCatalogBaustellenArtModel
    {
        int MasterCatalogId { get; set; }
        int BaustellenartID { get; set; }
        string Bezeichnung { get; set; }
        string KurzName { get; set; }
        string Culture { get; set; }
    }
}
