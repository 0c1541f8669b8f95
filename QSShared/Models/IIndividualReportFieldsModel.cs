/*
 * Adds nothing to IModel except a redeclared int ID.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IIndividualReportFieldsModel : IModel
    {
        int ID { get; set; }
    }
}
