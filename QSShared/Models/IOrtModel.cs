/*
 * Declares an Ort with a Bezeichnung and a string Postleitzahl.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IOrtModel : IModel
    {
        int ID { get; set; }
        string Bezeichnung { get; set; }
        string Postleitzahl { get; set; }
    }
}
