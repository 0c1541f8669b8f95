/*
 * Declares a BewertungsKriterium record under a BewertungsRubrikID, with a short Kennzahl, an
 * optional decimal Soll, an optional EscallationLevelId, and Gfb and IsActive flags.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IBewertungsKriteriumModel : IModel
    {
        int ID { get; set; }
        int BewertungsRubrikID { get; set; }
        string Bezeichnung { get; set; }
        short Kennzahl { get; set; }
        decimal? Soll { get; set; }
        int? EscallationLevelId { get; set; }
        bool Gfb { get; set;}
        bool IsActive { get; set; }
    }
}
