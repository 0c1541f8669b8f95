/*
 * Declares a BewertungsGruppe record with a Bezeichnung and a short Nummer.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IBewertungsGruppeModel : IModel
    {
        int ID { get; set; }
        string Bezeichnung { get; set; }
        short Nummer { get; set; }
    }
}
