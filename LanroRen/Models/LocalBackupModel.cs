namespace LanroRen.Models
{
    using System;

    using LanroRen.Models.Interfaces;

    using SQLite;

    using QSShared.Interfaces;

    /// <summary>
    /// The LokaleSicherungModel. Speichert den JSON-String einer filteredDevice Liste
    /// </summary>
    public class LocalBackupModel : IModelAuswahl
    {
        /// <summary>
        /// Gets or sets the ID.
        /// The Primary Key of the LokaleSicherungModel in the local database.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the Json.
        /// The Json-String of the filteredDeviceList
        /// </summary>
        public string Json { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// The description of the LokaleSicherungModel.
        /// </summary>
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        public bool IstAusgewaehlt { get; set; }

        /// <summary>
        /// SQLite-net stores DateTime as ticks or as text, depending on the connection's
        /// storeDateTimeAsTicks setting, so both sides must agree when reading.
        /// </summary>
        public DateTime SpeicherDatum { get; set; }
    }
}
