/*
 * Maps a field label with an identifier, name, value, activation flag and sort order.
 */
using QSShared.Models;
using SQLite;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    public class FieldLabelModel : IFieldLabelModel
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string LabelId { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Plain backing field; the getter and setter only pass the value through.
        /// </summary>
        string _value;
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public bool IsActivationNeeded { get; set; }
        /// <summary>
        /// Sort position of the label.
        /// </summary>
        public short OrderBy { get; set; }
    }
}
