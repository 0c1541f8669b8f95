/*
 * Has the same three members as IBaustellenArtModel but does not inherit IModel.
 */
namespace QSShared.Models
{
    public interface IBaustellenArtReportModel
    {
        int ID { get; set; }
        string Bezeichnung { get; set; }
        string KurzName { get; set; }
    }
}
