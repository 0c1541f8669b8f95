namespace LanroRen.Models
{
    using QSShared.Models;

    using SQLite;

    using SQLiteNetExtensions.Attributes;

    using QSShared.Interfaces;

    /// <summary>
    /// Mitarbeiter Auftraggeber Modell
    /// </summary>
    public class MitarbeiterAuftraggeberModel : IMitarbeiterAuftraggeberModel
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        [PrimaryKey]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the auftraggeber id.
        /// </summary>
        [ForeignKey(typeof(AuftraggeberModel))]
        public int AuftraggeberID { get; set; }

        /// <summary>
        /// Gets or sets the mitarbeiter id.
        /// </summary>
        [ForeignKey(typeof(MitarbeiterModel))]
        public int MitarbeiterID { get; set; }

        /// <summary>
        /// Gets or sets the auftraggeber.
        /// </summary>
        [OneToOne]
        public AuftraggeberModel Auftraggeber { get; set; }

        /// <summary>
        /// Gets or sets the mitarbeiter.
        /// </summary>
        [OneToOne]
        public MitarbeiterModel Mitarbeiter { get; set; }
    }
}
