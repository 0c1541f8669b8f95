/*
 * Declares settings of one criterion for an Auftraggeber: an optional EskalationsStufeID and Soll,
 * and Gfb held both as an sbyte and as a bool.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IKriterienKatalogInfoModel : IModel
    {
        int ID { get; set; }
        int AuftraggeberID { get; set; }
        int BewertungsKriteriumID { get; set; }
        int? EskalationsStufeID { get; set; }
        decimal? Soll { get; set; }
        sbyte Gfb { get; set; }
        /// <summary>
        /// The interface does not keep GfbTrue and Gfb in step.
        /// </summary>
        bool GfbTrue { get; set; }
    }
}
