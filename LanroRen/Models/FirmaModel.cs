/*
 * Maps a company with its address and contact data to SQLite for selection lists. It declares two
 * relation lists, Kontrollen and BaustellenArten, which JSON serialization skips.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using QSShared.Models;
using LanroRen.Models.Base;
using LanroRen.Models.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    public class FirmaModel : BaseModel, IFirmaModel, IModelAuswahl
    {
        /// <summary>
        /// Not AutoIncrement, so the ID comes with the data.
        /// </summary>
        [PrimaryKey]
        public int ID { get; set; }
        public string Anrede { get; set; }
        public string Bezeichnung { get; set; }
        public string Email { get; set; }
        public string Fax { get; set; }
        public string HausNr { get; set; }
        public string Homepage { get; set; }
        public string KurzName { get; set; }
        public string Nachname { get; set; }
        public string Ort { get; set; }
        public string Postleitzahl { get; set; }
        public string Strasse { get; set; }
        public string Telefon { get; set; }
        public string Vorname { get; set; }
        /// <summary>
        /// Integer check code held with the company.
        /// </summary>
        public int PruefCode { get; set; }
        public string Bemerkung { get; set; }

        /// <summary>
        /// Has no access modifier, so it is private. [JsonIgnore] keeps it out of JSON in any case.
        /// </summary>
        [OneToMany]
        [JsonIgnore]
        List<KontrolleModel> Kontrollen { get; set; }

        /// <summary>
        /// Private for the same reason and excluded from JSON.
        /// </summary>
        [OneToMany]
        [JsonIgnore]
        List<BaustellenArtModel> BaustellenArten { get; set; }
    }
}
