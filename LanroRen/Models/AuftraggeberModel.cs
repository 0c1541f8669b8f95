/*
 * Maps one client (Auftraggeber) to a SQLite table, holding its address, branding, language,
 * catalog reference and three decimal group maxima. The other models point to it through
 * AuftraggeberID foreign keys.
 */
using System;
using Newtonsoft.Json;
using QSShared.Models;
using LanroRen.Models.Base;
using LanroRen.Models.Interfaces;
using SQLite;

namespace LanroRen.Models
{
    public class AuftraggeberModel : BaseModel, IAuftraggeberModel, IModelAuswahl
    {
        /// <summary>
        /// Not AutoIncrement, so the ID must be set before the row is inserted.
        /// </summary>
        [PrimaryKey]
        public int ID { get; set; }
        public string Bezeichnung { get; set; }
        public string KurzName { get; set; }
        public string LogoDatei { get; set; }
        public string Name { get; set; }
        public string Strabe { get; set; }
        public string Hausnummer { get; set; }
        public int Plz { get; set; }
        public string Ort { get; set; }
        public string Webseite { get; set; }
        public string Subdomain { get; set; }
        public int LanguageID { get; set; }
        public int MasterCatalogId { get; set; }
        public decimal MaximumGruppe1 { get; set; }
        public decimal MaximumGruppe2 { get; set; }
        public decimal MaximumGruppe3 { get; set; }
        public string PortalTheme { get; set; }
        public string SenderEmail { get; set; }
        /// <summary>
        /// Nullable, so a client without a configuration date stores NULL.
        /// </summary>
        public DateTime? ConfigurationDate { get; set; }
    }
}
