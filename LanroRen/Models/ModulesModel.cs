namespace LanroRen.Models
{
    using QSShared.Models;

    using SQLite;

    using QSShared.Interfaces;

    /// <summary>
    /// The Modules Model.
    /// </summary>
    public class ModulesModel : IModulesModel
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        [PrimaryKey]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Nicht alle Module!! nur die die die LanroRen unterstützt.
        /// </summary>
        public static class KnownModules
        {
            /// <summary>
            /// The positive aspekte erwähnen.
            /// </summary>
            public static string PositiveAspekteErwähnen = nameof(PositiveAspekteErwähnen);

            /// <summary>
            /// The av einverständnis.
            /// </summary>
            public static string AVEinverständnis = nameof(AVEinverständnis);
        }
    }
}
