/*
 * Declares a field label with a string LabelId beside the int ID, Name and Value strings, an
 * IsActivationNeeded flag and a short OrderBy.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IFieldLabelModel : IModel
    {
        int ID { get; set; }
        string LabelId { get; set; }
        string Name { get; set; }
        string Value { get; set; }
        bool IsActivationNeeded { get; set; }
        short OrderBy { get; set; }
    }
}
