/*
 * Declares a contact for each AuftraggeberID, BaustellenArtID and FirmaID: salutation, name, mail
 * and phone strings, a bool GenderFlag and an optional short StatistikFlag.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IFirmaBaustellenArtModel : IModel
    {
        /// <summary>
        /// ID is not redeclared here, so it comes from IModel alone.
        /// </summary>
        int AuftraggeberID { get; set; }
        int BaustellenArtID { get; set; }
        int FirmaID { get; set; }
        string Anrede { get; set; }
        string Email { get; set; }
        string Nachname { get; set; }
        string Vorname { get; set; }
        short? StatistikFlag { get; set; }
        bool GenderFlag { get; set; }
        string Telefon { get; set; }
    }
}
