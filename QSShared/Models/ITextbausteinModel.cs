/*
 * Declares a Text for one AuftraggeberID, with BewertungsKriteriumVon and BewertungsKriteriumBis
 * held as strings rather than ids.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface ITextbausteinModel : IModel
    {
        int ID { get; set; }
        int AuftraggeberID { get; set; }
        string BewertungsKriteriumBis { get; set; }
        string BewertungsKriteriumVon { get; set; }
        string Text { get; set; }
    }
}
