/*
 * Links a ReportID to an AuftraggeberID under the row's own ID.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IIndividualReportAuftraggeberModel : IModel
    {
        int ID { get; set; }
        int ReportID { get; set; }
        int AuftraggeberID { get; set; }
    }
}
