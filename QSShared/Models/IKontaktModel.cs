/*
 * Declares a Kontakt with salutation, name, phone, fax and mail strings and a short Sortierung.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IKontaktModel : IModel
    {
        int ID { get; set; }
        string Anrede { get; set; }
        string EMail { get; set; }
        string Fax { get; set; }
        string Nachname { get; set; }
        short Sortierung { get; set; }
        string Telefon { get; set; }
        string Vorname { get; set; }
    }
}
