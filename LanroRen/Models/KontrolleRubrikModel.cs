/*
 * SQLite row for one rubric within a Kontrolle, keyed to KontrolleModel and BewertungsRubrikModel.
 * It holds its check flag, status and internal remark, and owns its criteria through a cascading
 * list. The parent and catalog references are kept out of JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    using QSShared.Models;
    using Views.Kontrolle;

    public class KontrolleRubrikModel : IKontrolleRubrikModel
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(BewertungsRubrikModel))]
        public int BewertungsRubrikID { get; set; }

        [ForeignKey(typeof(KontrolleModel))]
        public int KontrolleID { get; set; }

        /// <summary>
        /// KontrolleModel.Bild treats a PruefFlag of 0 on any rubric as unfinished.
        /// </summary>
        public short PruefFlag { get; set; }

        public string interneBemerkung { get; set; }
        public RubrikStatus Status { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeDelete | CascadeOperation.CascadeInsert | CascadeOperation.CascadeRead | CascadeOperation.CascadeDelete)]
        public List<KontrolleKriteriumModel> KontrollKriterien { get; set; }

        [ManyToOne]
        [JsonIgnore]
        public KontrolleModel Kontrolle { get; set; }

        [OneToOne]
        [JsonIgnore]
        public BewertungsRubrikModel BewertungsRubrik { get; set; }

        /// <summary>
        /// Excluded from JSON but still stored as a column.
        /// </summary>
        [JsonIgnore]
        public int AnzahlMaengel { get; set; }
    }
}
