/*
 * Declares a Maengel row, keyed like IKontrolleKriteriumModel by criterion and KontrolleRubrikID,
 * with a short Anerkannt, an optional AberkanntDatum and optional Punkte.
 */
using System;
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IKontrolleMaengelModel : IModel
    {
        int ID { get; set; }
        int BewertungsKriteriumID { get; set; }
        int KontrolleRubrikID { get; set; }
        short Anerkannt { get; set; }
        DateTime? AberkanntDatum { get; set; }
        decimal? Punkte { get; set; }
    }
}
