/*
 * SQLite row tying one file string to a KontrolleKriteriumModel. KontrolleKriteriumID is the key
 * from which the parent's cascading KontrolleKriteriumNoteFiles list is built, and the parent
 * reference is kept out of JSON.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    using QSShared.Interfaces;

    public class KontrolleKriteriumNoteFileModel : IModel
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        public string File { get; set; }

        [ForeignKey(typeof(KontrolleKriteriumModel))]
        public int KontrolleKriteriumID { get; set; }

        [ManyToOne]
        [JsonIgnore]
        public KontrolleKriteriumModel KontrolleKriterium { get; set; }
    }
}
