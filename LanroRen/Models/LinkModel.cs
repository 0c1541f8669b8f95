namespace LanroRen.Models
{
    using QSShared.Models;

    using SQLite;

    using QSShared.Interfaces;

    /// <summary>
    /// SequenceNumber and ClientID are plain columns, with no index or uniqueness declared.
    /// </summary>
    public class LinkModel : ILinkModel
    {
        /// <summary>
        /// Gets or sets the Primary Key.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// Gets or sets the href.
        /// </summary>
        public string Href { get; set; }

        /// <summary>
        /// Gets or sets the sequence number.
        /// </summary>
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the client id.
        /// </summary>
        public int ClientID { get; set; }
    }
}
