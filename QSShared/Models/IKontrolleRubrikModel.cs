/*
 * Declares a Rubrik within a Kontrolle: a BewertungsRubrikID, a KontrolleID and a short PruefFlag.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IKontrolleRubrikModel : IModel
    {
        int ID { get; set; }
        int BewertungsRubrikID { get; set; }
        int KontrolleID { get; set; }
        short PruefFlag { get; set; }
    }
}
