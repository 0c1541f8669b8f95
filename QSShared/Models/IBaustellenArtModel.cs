/*
 * Declares a BaustellenArt record with an ID, a Bezeichnung and a KurzName.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IBaustellenArtModel : IModel
    {
        int ID { get; set; }
        string Bezeichnung { get; set; }
        string KurzName { get; set; }
    }
}
