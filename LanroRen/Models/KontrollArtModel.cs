/*
 * Maps an inspection type that may belong to one Auftraggeber. It holds the Kontrollen of that
 * type, and both of these relations are left out of JSON.
 */
using QSShared.Models;
using LanroRen.Models.Interfaces;
using SQLite;
using System.Collections.Generic;
using LanroRen.Models.Base;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    public class KontrollArtModel : BaseModel, IKontrollArtModel, IModelAuswahl
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Nullable, so an inspection type can exist without a client.
        /// </summary>
        [ForeignKey(typeof(AuftraggeberModel))]
        public int? AuftraggeberID { get; set; }       
        
        /// <summary>
        /// The OneToOne relation names AuftraggeberID explicitly as its foreign key, so the link
        /// does not depend on naming conventions.
        /// </summary>
        [JsonIgnore]
        [OneToOne("AuftraggeberID", null)]
        public AuftraggeberModel Auftraggeber { get; set; }

        [JsonIgnore]
        [OneToMany]
        public List<KontrolleModel> Kontrollen { get; set; }

        
        /// <summary>
        /// Plain backing field; it carries no extra logic.
        /// </summary>
        bool _isDisabled;
        public bool IsDisabled { get { return _isDisabled; } set { _isDisabled = value; } }
    }
}
