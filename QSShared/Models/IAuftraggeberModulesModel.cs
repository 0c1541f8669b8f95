/*
 * Links an AuftraggeberID to a ModuleID under the row's own ID.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IAuftraggeberModulesModel : IModel
    {
        int ID { get; set; }
        int AuftraggeberID { get; set; }
        int ModuleID { get; set; }
    }
}
