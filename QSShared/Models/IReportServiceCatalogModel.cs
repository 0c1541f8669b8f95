/*
 * Adds nothing to IModel except a redeclared int ID.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IReportServiceCatalogModel : IModel
    {
        int ID { get; set; }
    }
}
