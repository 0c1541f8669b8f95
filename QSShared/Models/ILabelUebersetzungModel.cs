/*
 * Declares one Uebersetzung text for a LabelID in a given LanguageID.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface ILabelUebersetzungModel : IModel
    {
        int ID { get; set; }
        string Uebersetzung { get; set; }
        int LabelID { get; set; }
        int LanguageID { get; set; }
    }
}
