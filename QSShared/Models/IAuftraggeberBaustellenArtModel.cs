/*
 * Links an AuftraggeberID to a BaustellenArtID, with the row's own ID inherited from IModel.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IAuftraggeberBaustellenArtModel : IModel
    {
        int AuftraggeberID { get; set; }
        int BaustellenArtID { get; set; }
    }
}
