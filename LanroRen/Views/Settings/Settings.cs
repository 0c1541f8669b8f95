using Plugin.Settings.Abstractions;

namespace LanroRen.Views.Settings
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// GeneralSettings is stored under this fixed key, while the other settings use their
        /// property names as keys.
        /// </summary>
        private const string SettingsKey = "settings_key";

        private static readonly string SettingsDefault = string.Empty;

        /// <summary>
        /// CrossSettings.Current is read on every access and is not cached here.
        /// </summary>
        private static ISettings AppSettings => Plugin.Settings.CrossSettings.Current;

        public static int DefaultLanguageID
        {
            get
            {
                // Returns 1 until a value is saved; SettingsViewModel maps 1 to the German-first
                // order on iOS.
                return AppSettings.GetValueOrDefault<int>(nameof(DefaultLanguageID), 1);
            }
            set
            {
                AppSettings.AddOrUpdateValue<int>(nameof(DefaultLanguageID), value);
            }
        }

        public static uint DeleteInspectionsInterval
        {
            get
            {
                // Returns 30 until a value is saved; the value is a uint, so it can never be
                // negative.
                return AppSettings.GetValueOrDefault<uint>(nameof(DeleteInspectionsInterval), 30);
            }
            set
            {
                AppSettings.AddOrUpdateValue<uint>(nameof(DeleteInspectionsInterval), value);
            }
        }

        public static bool RunFirstTimeInitializazion
        {
            get
            {
                // Stays false until Reinitialize sets it to true.
                return AppSettings.GetValueOrDefault<bool>(nameof(RunFirstTimeInitializazion), false);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(nameof(RunFirstTimeInitializazion), value);
            }
        }

        public static string GeneralSettings
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(SettingsKey, SettingsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(SettingsKey, value);
            }
        }
    }
}
