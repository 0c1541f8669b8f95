/*
 * Flat result line without SQLite keys. It joins group, rubric and criterion labels with a
 * Kennzahl and points, and holds the check and defect states and an optional Nachtrag as booleans.
 */
using QSShared.Models;

namespace LanroRen.Models
{
    public class KontrolleKriteriumResultModel : IKontrolleKriteriumResultModel
    {
        public string BewertungsGruppeBezeichnung { get; set; }

        public string BewertungsRubrikBezeichnung { get; set; }

        public string BewertungsKriteriumBezeichnung { get; set; }

        public string Kennzahl { get; set; }

        public decimal? Punkte { get; set; }

        public bool Pruefbar { get; set; }

        public bool Maengel { get; set; }

        public bool? Nachtrag { get; set; }
    }
}
