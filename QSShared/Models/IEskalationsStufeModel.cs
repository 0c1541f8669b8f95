/*
 * Declares an EskalationsStufe with a Bezeichnung and an int Farbe.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IEskalationsStufeModel : IModel
    {
        int ID { get; set; }
        string Bezeichnung { get; set; }
        int Farbe { get; set; }
    }
}
