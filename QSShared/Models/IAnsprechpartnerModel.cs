/*
 * Declares an Ansprechpartner record with its ID from IModel, an AuftraggeberID, salutation, mail
 * and name strings, and a short AktivFlag.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IAnsprechpartnerModel : IModel
    {
        int AuftraggeberID { get; set; }
        string Anrede { get; set; }
        string Email { get; set; }
        string Nachname { get; set; }
        string Vorname { get; set; }
        short AktivFlag { get; set; }
    }
}
