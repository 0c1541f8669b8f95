/*
 * Links a MitarbeiterID to an AuftraggeberID under the row's own ID.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IMitarbeiterAuftraggeberModel : IModel
    {
        int ID { get; set; }
        int AuftraggeberID { get; set; }
        int MitarbeiterID { get; set; }
    }
}
