/*
 * Maps a rating rubric that sits between a BewertungsGruppe and its criteria. Reading a rubric
 * with its children cascades up to the group and down to the criteria.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using QSShared.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    public class BewertungsRubrikModel : IBewertungsRubrikModel
    {
        [PrimaryKey]
        public int ID { get; set; }

        public int MasterCatalogId { get; set; }

        public string Bezeichnung { get; set; }

        public short Nummer { get; set; }

        /// <summary>
        /// CascadeRead loads the group whenever the rubric is read with its children, using
        /// BewertungsGruppeID.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public BewertungsGruppeModel BewertungsGrupp { get; set; }

        [ForeignKey(typeof(BewertungsGruppeModel))]
        public int BewertungsGruppeID { get; set; }

        /// <summary>
        /// Also loaded on a cascade read. The criteria's own lists are not cascaded, so they stay
        /// unloaded.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead)]
        public List<BewertungsKriteriumModel> BewertungsKriteriums { get; set; }


    }
}
