/*
 * Language row with name, abbreviation and culture, owning its label translations through
 * cascading read and insert.
 */
namespace LanroRen.Models
{
    using System.Collections.Generic;

    using QSShared.Models;

    using SQLite;

    using SQLiteNetExtensions.Attributes;

    using QSShared.Interfaces;

    public class LanguageModel: ILanguageModel, IModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Alias of ID: reading or writing LanguageID reads or writes the primary key, so both
        /// always hold the same value.
        /// </summary>
        public int LanguageID { get { return this.ID; } set { this.ID = value; } }

        public string Name { get; set; }

        public string Abbr { get; set; }

        public string Culture { get; set; }
        
        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public List<LabelUebersetzungModel> LabelUebersetzungen { get; set; }

        /// <summary>
        /// Returns Name, so the language displays by name wherever ToString is used.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
