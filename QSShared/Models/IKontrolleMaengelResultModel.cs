/*
 * Flat Maengel result naming the Gruppe, Rubrik and Kriterium with their numbers, a string
 * Kennzahl, optional Punkte, an Anerkannt flag and an optional AberkanntDatum.
 */
using System;

namespace QSShared.Models
{
    public interface IKontrolleMaengelResultModel
    {
        int ID { get; set; }

        string BewertungsGruppeBezeichnung { get; set; }

        int BewertungsGruppeNummer { get; set; }

        string BewertungsRubrikBezeichnung { get; set; }

        int BewertungsRubrikNummer { get; set; }

        string BewertungsKriteriumBezeichnung { get; set; }

        string Kennzahl { get; set; }

        decimal? Punkte { get; set; }

        /// <summary>
        /// Anerkannt is a bool here, while IKontrolleMaengelModel stores it as a short, so mapping
        /// between the two needs a conversion.
        /// </summary>
        bool Anerkannt { get; set; }

        DateTime? AberkanntDatum { get; set; }
    }
}
