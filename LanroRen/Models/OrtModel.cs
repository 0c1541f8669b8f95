namespace LanroRen.Models
{
    using Newtonsoft.Json;

    using QSShared.Models;

    using SQLite;

    using SQLiteNetExtensions.Attributes;

    using QSShared.Interfaces;

    /// <summary>
    /// Ort Modell
    /// </summary>
    public class OrtModel : IOrtModel
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the Bezeichung.
        /// </summary>
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Gets or sets the Postleitzahl.
        /// </summary>
        public string Postleitzahl { get; set; }

        /// <summary>
        /// Gets or sets the Kontrolle.
        /// </summary>
        [OneToOne]
        [JsonIgnore]
        public KontrolleModel Kontrolle { get; set; }
    }
}
