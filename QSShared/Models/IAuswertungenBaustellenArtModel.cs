/*
 * Flat row of one BaustellenartID for an AuftraggeberID, with its names, an optional short
 * StatistikFlag and a Culture string; it has no ID.
 */
namespace QSShared.Models
{
    public interface IAuswertungenBaustellenArtModel
    {
        int AuftraggeberID { get; set; }
        int BaustellenartID { get; set; }
        string Bezeichnung { get; set; }
        string KurzName { get; set; }
        short? StatistikFlag { get; set; }
        string Culture { get; set; }
    }
}
