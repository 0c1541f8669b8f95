/*
 * Declares one checked criterion: a BewertungsKriteriumID within a KontrolleRubrikID, short
 * PruefFlag and MaengelFlag values, optional decimal Punkte and an optional MaengelDatum.
 */
using System;
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IKontrolleKriteriumModel : IModel
    {
        int ID { get; set; }
        int BewertungsKriteriumID { get; set; }
        int KontrolleRubrikID { get; set; }
        short PruefFlag { get; set; }
        short MaengelFlag { get; set; }
        decimal? Punkte { get; set; }
        DateTime? MaengelDatum { get; set; }
    }
}
