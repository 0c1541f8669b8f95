/*
 * Declares a Firma record with name, contact, address and web strings, an int PruefCode and a
 * Bemerkung.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IFirmaModel : IModel
    {
        int ID { get; set; }
        string Anrede { get; set; }
        string Bezeichnung { get; set; }
        string Email { get; set; }
        string Fax { get; set; }
        string HausNr { get; set; }
        string Homepage { get; set; }
        string KurzName { get; set; }
        string Nachname { get; set; }
        string Ort { get; set; }
        /// <summary>
        /// Postleitzahl and HausNr are strings, so values with leading zeros or letters fit.
        /// </summary>
        string Postleitzahl { get; set; }
        string Strasse { get; set; }
        string Telefon { get; set; }
        string Vorname { get; set; }
        int PruefCode { get; set; }
        string Bemerkung { get; set; }
    }
}
