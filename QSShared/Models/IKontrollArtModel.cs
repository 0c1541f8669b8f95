/*
 * Declares a KontrollArt with a Bezeichnung; AuftraggeberID is nullable, so a row may carry none.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IKontrollArtModel : IModel
    {
        int ID { get; set; }
        string Bezeichnung { get; set; }
        int? AuftraggeberID { get; set; }
    }
}
