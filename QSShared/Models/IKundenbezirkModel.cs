/*
 * Declares a Kundenbezirk with a Bezeichnung and a string Nummer.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IKundenbezirkModel:IModel
    {
        int ID { get; set; }

        string Bezeichnung { get; set; }

        string Nummer { get; set; }
    }
}
