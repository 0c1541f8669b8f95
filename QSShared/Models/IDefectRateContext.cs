/*
 * Carries an Auftraggeber name, its id and a logo file name.
 */
namespace QSShared.Models
{
    public interface IDefectRateContext
    {
        string Auftraggeber { get; set; }
        int AuftraggeberId { get; set; }
        string LogoFilename { get; set; }
    }
}
