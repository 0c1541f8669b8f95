/*
 * Declares an Auftraggeber record: names, address, web and Subdomain strings, language and master
 * catalog ids, three decimal group maxima, a PortalTheme, a SenderEmail and an optional
 * ConfigurationDate.
 */
using System;
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IAuftraggeberModel : IModel
    {
        int ID { get; set; }
        string Bezeichnung { get; set; }
        string KurzName { get; set; }
        string LogoDatei { get; set; }
        string Name { get; set; }
        string Strabe { get; set; }
        string Hausnummer { get; set; }
        /// <summary>
        /// Plz is an int, unlike the string Postleitzahl on IFirmaModel and IOrtModel, so it cannot
        /// keep a leading zero.
        /// </summary>
        int Plz { get; set; }
        string Ort { get; set; }
        string Webseite { get; set; }
        string Subdomain { get; set; }
        int LanguageID { get; set; }
        int MasterCatalogId { get; set; }
        decimal MaximumGruppe1 { get; set; }
        decimal MaximumGruppe2 { get; set; }
        decimal MaximumGruppe3 { get; set; }
        string PortalTheme { get; set; }
        string SenderEmail { get; set; }
        DateTime? ConfigurationDate { get; set; }
    }
}
