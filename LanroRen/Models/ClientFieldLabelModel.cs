/*
 * Maps a client-specific text for a field label, tied to FieldLabelModel by FieldLabelID.
 */
using Newtonsoft.Json;
using QSShared.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    public class ClientFieldLabelModel : IClientFieldLabelModel
    {
        [PrimaryKey]
        public int ID { get; set; }

        /// <summary>
        /// Nullable and without a foreign key, so a row may belong to no client.
        /// </summary>
        public int? ClientID { get; set; }

        [ManyToOne]
        public FieldLabelModel FieldLabel { get; set; }

        [ForeignKey(typeof(FieldLabelModel))]
        public int FieldLabelID { get; set; }

        /// <summary>
        /// Plain backing field; the property adds no logic.
        /// </summary>
        string _fieldLabelValue;
        public string FieldLabelValue
        {
            get { return _fieldLabelValue; }
            set { _fieldLabelValue = value; }
        }

        public bool IsActive { get; set; }
    }
}
