/*
 * Translation of one column of one row in a named table for one language, addressed by Table,
 * RowId, Column and LanguageId. These are plain values without foreign-key links.
 */
namespace LanroRen.Models
{
    using Newtonsoft.Json;

    using QSShared.Models;

    using SQLite;

    using SQLiteNetExtensions.Attributes;

    using QSShared.Interfaces;

    public class TranslationModel: ITranslationModel
    {
        [PrimaryKey]
        public int ID { get; set; }

        public string Table { get; set; }

        public int RowId { get; set; }

        public string Column { get; set; }

        public int LanguageId { get; set; }

        public string Translation { get; set; }
    }
}
