/*
 * Maps a single rating criterion within a rubric, with an optional target value and escalation
 * level. The rubric's cascade read loads it, and it lists its catalog and control entries as
 * children.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using QSShared.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    public class BewertungsKriteriumModel : IBewertungsKriteriumModel
    {
        [PrimaryKey]
        public int ID { get; set; }

        public string Bezeichnung { get; set; }

        public short Kennzahl { get; set; }

        /// <summary>
        /// A null value means the criterion has no target.
        /// </summary>
        public decimal? Soll { get; set; }

        public int? EscallationLevelId { get; set; }

        public bool Gfb { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Links this criterion back to its rubric, which places it in
        /// BewertungsRubrikModel.BewertungsKriteriums.
        /// </summary>
        [ForeignKey(typeof(BewertungsRubrikModel))]
        public int BewertungsRubrikID { get; set; }

        /// <summary>
        /// These two lists have no cascade, so they are loaded only by an explicit child read.
        /// </summary>
        [OneToMany]
        public List<KriterienKatalogModel> KriterienKataloge { get; set; }

        [OneToMany]
        public List<KontrolleKriteriumModel> KontrollKriterien { get; set; }
    }
}
