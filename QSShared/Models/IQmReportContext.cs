/*
 * Carries report inputs: three decimal DMaxGruppe values, the Auftraggeber name and id, a logo
 * file name, and Ersteller and Verantwortlich names.
 */
namespace QSShared.Models
{
    public interface IQmReportContext
    {
        decimal DMaxGruppe1 { get; set; }
        decimal DMaxGruppe2 { get; set; }
        decimal DMaxGruppe3 { get; set; }
        string Auftraggeber { get; set; }
        int AuftraggeberId { get; set; }
        string Ersteller { get; set; }
        string LogoFilename { get; set; }
        string Verantwortlich { get; set; }
    }
}
