/*
 * UI label keyed by a unique Bezeichnung. Its per-language translations are read and inserted with
 * it through cascade, but deletes are not cascaded.
 */
namespace LanroRen.Models
{
    using System.Collections.Generic;

    using QSShared.Models;

    using SQLite;

    using SQLiteNetExtensions.Attributes;

    using QSShared.Interfaces;

    public class LabelModel: ILabelModel
    {
        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }

        [Unique]
        public string Bezeichnung { get; set; }
        
        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public List<LabelUebersetzungModel> LabelUebersetzungen { get; set; }
    }
}
