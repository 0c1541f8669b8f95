/*
 * Declares a key and value text pair for one AuftraggeberID; the interface sets no rule on key
 * uniqueness.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IAuftraggeberDefaultTextsModel : IModel
    {
        int ID { get; set; }
        int AuftraggeberID { get; set; }
        string DefaultTextKey { get; set; }
        string DefaultTextValue { get; set; }
    }
}
