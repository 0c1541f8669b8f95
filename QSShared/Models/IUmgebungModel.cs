/*
 * Declares one settings record: FTP connection values, a set of directory paths, mail subject and
 * body templates, a mailbox path, two short flags and five optional PageAddress bytes.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IUmgebungModel : IModel
    {
        int ID { get; set; }
        string FtpServer { get; set; }
        short? FtpPort { get; set; }
        string FtpVerzeichnis { get; set; }
        string FtpBenutzer { get; set; }
        string FtpPasswort { get; set; }
        /// <summary>
        /// The flags are nullable shorts, so each can be unset as well as hold a value.
        /// </summary>
        short? FtpDateienEntfernenFlag { get; set; }
        string VerzeichnisArchiv { get; set; }
        string VerzeichnisUngueltig { get; set; }
        string VerzeichnisFirmen { get; set; }
        string VerzeichnisDoppelt { get; set; }
        string VerzeichnisEingang { get; set; }
        string VerzeichnisExcel { get; set; }
        string VerzeichnisLogos { get; set; }
        /// <summary>
        /// These form four subject and body pairs, one for each combination of Benach or Korrektur
        /// with Ohne or Mit.
        /// </summary>
        string MailBenachOhneSubject { get; set; }
        string MailBenachOhneBody { get; set; }
        string MailBenachMitSubject { get; set; }
        string MailBenachMitBody { get; set; }
        string MailKorrekturOhneSubject { get; set; }
        string MailKorrekturOhneBody { get; set; }
        string MailKorrekturMitSubject { get; set; }
        string MailKorrekturMitBody { get; set; }
        string MailboxPfadEinspruch { get; set; }
        short? ImportLockFlag { get; set; }
        short? TestSystemFlag { get; set; }
        /// <summary>
        /// There are five nullable bytes, each holding 0 to 255 or null.
        /// </summary>
        byte? PageAddress1 { get; set; }
        byte? PageAddress2 { get; set; }
        byte? PageAddress3 { get; set; }
        byte? PageAddress4 { get; set; }
        byte? PageAddress5 { get; set; }
    }
}
