/*
 * Flat statistics row for each Art, Gruppe and Rubrik, holding short numbers, names and two int
 * counts, AnzahlMN and AnzahlMJ.
 */
namespace QSShared.Models
{
    public interface IStatistikKennzahlen
    {
        int ArtID { get; set; }
        string Art { get; set; }
        short GruppeNr { get; set; }
        string Gruppe { get; set; }
        short RubrikNr { get; set; }
        string Rubrik { get; set; }
        int AnzahlMN { get; set; }
        int AnzahlMJ { get; set; }
    }
}
