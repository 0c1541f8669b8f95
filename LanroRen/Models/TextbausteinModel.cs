namespace LanroRen.Models
{
    using QSShared.Models;

    using SQLite;

    using QSShared.Interfaces;

    /// <summary>
    /// The textbaustein model.
    /// </summary>
    public class TextbausteinModel : ITextbausteinModel
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the auftraggeber id.
        /// </summary>
        public int AuftraggeberID { get; set; }

        /// <summary>
        /// Gets or sets the bewertungs kriterium bis.
        /// </summary>
        public string BewertungsKriteriumBis { get; set; }

        /// <summary>
        /// Gets or sets the bewertungs kriterium von.
        /// </summary>
        public string BewertungsKriteriumVon { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text { get; set; }
    }
}
