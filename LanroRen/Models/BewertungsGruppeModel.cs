/*
 * Maps a rating group, numbered by Nummer, whose rubrics are loaded as children.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using QSShared.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LanroRen.Models
{
    public class BewertungsGruppeModel : IBewertungsGruppeModel
    {
        [PrimaryKey]
        public int ID { get; set; }

        public string Bezeichnung { get; set; }

        public short Nummer { get; set; }

        /// <summary>
        /// Filled from BewertungsRubrikModel rows whose BewertungsGruppeID matches this ID.
        /// </summary>
        [OneToMany]
        public List<BewertungsRubrikModel> BewertungsRubriken { get; set; }
    }
}
