/*
 * Plain data holder for one finding: its ID, criterion identifier, note, criterion text and
 * optional score.
 */
namespace LanroRen.Views.Zusammenfassung
{
    public class ErgebnisMaengel
    {
        public int ID { get; set; }
        public string KriterienKennung { get; set; }
        public string Notiz { get; set; }
        public string KriterienText { get; set; }
        /// <summary>
        /// Both values are nullable, so a finding may have no points or no linked criterion.
        /// </summary>
        public decimal? KriterienPunkte { get; set; }
        public int? BewertungsKriteriumID { get; set; }
    }
}
