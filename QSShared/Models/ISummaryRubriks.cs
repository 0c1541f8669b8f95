/*
 * Holds SumAnzahlMN and SumAnzahlMJ for one BaustellenartID and GruppeNR.
 */
namespace QSShared.Models
{
    public interface ISummaryRubriks
    {
        int BaustellenartID { get; set; }
        int GruppeNR { get; set; }
        int SumAnzahlMN { get; set; }
        int SumAnzahlMJ { get; set; }
    }
}
