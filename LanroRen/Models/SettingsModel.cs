/*
 * Settings row holding user name, password, web service URL and language text. ID is not
 * auto-incremented, so the caller picks it.
 */
namespace LanroRen.Models
{
    using QSShared.Models;

    using SQLite;

    using QSShared.Interfaces;

    public class SettingsModel : ISettings
    {
        [PrimaryKey]
        public int ID { get; set; }

        public string UserName { get; set; }

        public string Passwort { get; set; }

        public string WebserviceURL { get; set; }

        /// <summary>
        /// Gets or sets Sprache.
        /// </summary>
        public string Sprache { get; set; }
    }
}
