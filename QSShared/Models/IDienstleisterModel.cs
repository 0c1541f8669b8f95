/*
 * Declares a Dienstleister record with a Bezeichnung, a MailCc string and a MailSignatur string.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IDienstleisterModel : IModel
    {
        int ID { get; set; }
        string Bezeichnung { get; set; }
        string MailCc { get; set; }
        string MailSignatur { get; set; }
    }
}
