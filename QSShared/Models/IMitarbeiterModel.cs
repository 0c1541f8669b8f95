/*
 * Declares a Mitarbeiter record: OrganisationsEinheitID, LanguageID, contact and name strings, an
 * optional short KontaktNummer, and flags for a confirmed sign-up and for enabled state.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IMitarbeiterModel : IModel
    {
        int ID { get; set; }
        int OrganisationsEinheitID { get; set; }
        bool HatAnmeldungBestaetigt { get; set; }
        /// <summary>
        /// AuftraggeberID and DienstleisterID are both nullable; the interface does not say whether
        /// one, both or neither is set.
        /// </summary>
        int? AuftraggeberID { get; set; }
        string Anrede { get; set; }
        int? DienstleisterID { get; set; }
        string Email { get; set; }
        string Fax { get; set; }
        short? KontaktNummer { get; set; }
        string Mobil { get; set; }
        string Nachname { get; set; }
        string Position { get; set; }
        string Telefon { get; set; }
        string Vorname { get; set; }
        int LanguageID { get; set; }
        bool IsEnabled { get; set; }
    }
}
