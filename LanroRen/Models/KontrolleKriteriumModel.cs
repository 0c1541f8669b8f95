/*
 * SQLite row for one criterion inside a checked rubric. Its foreign keys tie a
 * BewertungsKriteriumModel to its KontrolleRubrikModel, and the row holds check and defect flags,
 * points, a note and attached note files. SQLite-Net Extensions fills the navigation properties
 * from those keys. The back-references are hidden from JSON, so serializing a Kontrolle down its
 * lists does not walk back up.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    using QSShared.Models;

    public class KontrolleKriteriumModel : IKontrolleKriteriumModel
    {
        private DateTime? _maengelDatum;

        [AutoIncrement]
        [PrimaryKey]
        [Indexed]
        public int ID { get; set; }

        [ForeignKey(typeof(BewertungsKriteriumModel))]
        public int BewertungsKriteriumID { get; set;}

        [ForeignKey(typeof(KontrolleRubrikModel))]
        public int KontrolleRubrikID { get; set; }

        public short PruefFlag { get; set; }

        public short MaengelFlag { get; set; }

        public decimal? Punkte { get; set; }

        /// <summary>
        /// Stored in UTC in the backing field and returned as local time; null passes through
        /// unchanged in both directions.
        /// </summary>
        public DateTime? MaengelDatum
        {
            get
            {
                return _maengelDatum.HasValue ? (DateTime?)_maengelDatum.GetValueOrDefault().ToLocalTime() : null;
            }
            set { this._maengelDatum = value.HasValue ? (DateTime?)value.GetValueOrDefault().ToUniversalTime() : null; }
        }

        [ManyToOne]
        [JsonIgnore]
        public KontrolleRubrikModel KontrolleRubrik { get; set; }
      
        [ManyToOne]
        [JsonIgnore]
        public BewertungsKriteriumModel BewertungsKriterium { get; set; }

        public string Note { get; set; }

        /// <summary>
        /// Cascade flags let recursive inserts, reads and deletes of this criterion carry its note
        /// files along.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeDelete | CascadeOperation.CascadeInsert | CascadeOperation.CascadeRead | CascadeOperation.CascadeDelete)]
        public List<KontrolleKriteriumNoteFileModel> KontrolleKriteriumNoteFiles { get; set; } 
    }
}
