/*
 * Flat row naming one Kriterium together with its Gruppe and Rubrik, plus two int counts, AnzahlMN
 * and AnzahlMJ.
 */
namespace QSShared.Models
{
    public interface IClientKriteriumModel
    {
        int GruppeNr { get; set; }
        string Gruppe { get; set; }
        short RubrikNr { get; set; }
        int RubrikID { get; set; }
        string RubrikName { get; set; }
        int BewertungsKriteriumID { get; set; }
        /// <summary>
        /// The numbers differ in type: GruppeNr is an int, RubrikNr a short and KriteriumNummer a
        /// string.
        /// </summary>
        string KriteriumNummer { get; set; }
        string KriteriumName { get; set; }
        int AnzahlMN { get; set; }
        int AnzahlMJ { get; set; }
    }
}
