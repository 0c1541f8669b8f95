/*
 * One translated text for a label in one language. It is the join row between LabelModel and
 * LanguageModel, and SQLite-Net Extensions resolves its two foreign keys into the Label and
 * Language references.
 */
namespace LanroRen.Models
{
    using Newtonsoft.Json;

    using QSShared.Interfaces;
    using QSShared.Models;

    using SQLite;

    using SQLiteNetExtensions.Attributes;

    public class LabelUebersetzungModel: ILabelUebersetzungModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Uebersetzung { get; set; }

        [ForeignKey(typeof(LabelModel))]
        public int LabelID { get; set; }

        [ManyToOne]
        public LabelModel Label { get; set; }

        [ForeignKey(typeof(LanguageModel))]
        public int LanguageID { get; set; }

        [ManyToOne]
        public LanguageModel Language { get; set; }
    }
}
