/*
 * Declares a FieldLabelValue for one FieldLabelID with an IsActive flag; ClientID is nullable, so
 * a row may carry no client.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IClientFieldLabelModel : IModel
    {
        int ID { get; set; }
        int? ClientID { get; set; }
        int FieldLabelID { get; set; }
        string FieldLabelValue { get; set; }
        bool IsActive { get; set; }
    }
}
