namespace LanroRen.Models
{
    using LanroRen.Models.Base;
    using LanroRen.Models.Interfaces;

    using QSShared.Models;

    using SQLite;

    using QSShared.Interfaces;

    /// <summary>
    /// The VerrechnungsPosition Model.
    /// </summary>
    public class VerrechnungsPositionModel : BaseModel, IVerrechnungsPositionModel, IModelAuswahl
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        [PrimaryKey]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the Bezeichnung.
        /// </summary>
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Gets or sets the AuftraggeberID.
        /// </summary>
        public int? AuftraggeberID { get; set; }
    }
}
