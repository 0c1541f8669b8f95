/*
 * Mitarbeiter record stored in SQLite, with contact data, a language ID and enablement and
 * login-confirmation flags. ID is not auto-incremented, so it comes from outside. The links to
 * OrganisationsEinheit, Auftraggeber and Dienstleister are plain IDs without foreign-key
 * attributes or navigation properties.
 */
namespace LanroRen.Models
{
    using QSShared.Models;

    using SQLite;

    using QSShared.Interfaces;

    /// <summary>
    /// The mitarbeiter model.
    /// </summary>
    public class MitarbeiterModel : IMitarbeiterModel
    {
        [PrimaryKey]
        public int ID { get; set; }

        public int OrganisationsEinheitID { get; set; }

        public bool HatAnmeldungBestaetigt { get; set; }

        /// <summary>
        /// Nullable, so a Mitarbeiter may have no Auftraggeber.
        /// </summary>
        public int? AuftraggeberID { get; set; }

        public string Anrede { get; set; }

        public int? DienstleisterID { get; set; }

        public string Email { get; set; }

        public string Fax { get; set; }

        public short? KontaktNummer { get; set; }

        public string Mobil { get; set; }

        public string Nachname { get; set; }

        public string Position { get; set; }

        public string Telefon { get; set; }

        public string Vorname { get; set; }

        // ReSharper disable once InconsistentNaming
        public int LanguageID { get; set; }

        public bool IsEnabled { get; set; }
    }
}
