/*
 * Declares a Translation for one Table, RowId and Column in a LanguageId, the same addressing that
 * IAuditModel uses.
 */
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface ITranslationModel : IModel
    {
        int ID { get; set; }
        string Table { get; set; }
        int RowId { get; set; }
        string Column { get; set; }
        int LanguageId { get; set; }
        string Translation { get; set; }
    }
}
