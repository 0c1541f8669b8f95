/*
 * Declares a label with an ID and a Bezeichnung.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface ILabelModel : IModel
    {
        int ID { get; set; }
        string Bezeichnung { get; set; }
    }
}
