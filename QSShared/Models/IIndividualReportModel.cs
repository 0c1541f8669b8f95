/*
 * Declares a report with a ReportName and a ReportDescription.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IIndividualReportModel : IModel
    {
        int ID { get; set; }
        string ReportName { get; set; }
        string ReportDescription { get; set; }
    }
}
