/*
 * Gathers the Benachrichtigung, Einspruch and Korrektur texts of one Kontrolle, each with an id,
 * along with an upload flag and a HasMails test.
 */
namespace QSShared.Models
{
    public interface IKontrolleMailsModel
    {
        bool AllowEinspruchUpload { get; set; }

        int BenachrichtigungId { get; set; }

        string Benachrichtigung { get; set; }

        int EinspruchId { get; set; }

        string Einspruch { get; set; }

        int KontrolleID { get; set; }

        int KorrekturId { get; set; }

        string Korrektur { get; set; }

        /// <summary>
        /// The interface leaves the rule for this answer to the implementer.
        /// </summary>
        bool HasMails();
    }
}
