/*
 * Flat result row naming the Gruppe, Rubrik and Kriterium, with a string Kennzahl, optional
 * Punkte, and bool Pruefbar and Maengel flags.
 */
namespace QSShared.Models
{
    public interface IKontrolleKriteriumResultModel
    {
        string BewertungsGruppeBezeichnung { get; set; }

        string BewertungsRubrikBezeichnung { get; set; }

        string BewertungsKriteriumBezeichnung { get; set; }

        string Kennzahl { get; set; }

        decimal? Punkte { get; set; }

        bool Pruefbar { get; set; }

        bool Maengel { get; set; }

        /// <summary>
        /// Nachtrag is a nullable bool, so it has three states: true, false and null.
        /// </summary>
        bool? Nachtrag { get; set; }
    }
}
