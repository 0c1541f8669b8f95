/*
 * Holds the platform name strings for iOS, Android, Windows and Unknown as static fields.
 */
namespace QSShared.Models
{
    public static class AppVersions
    {
        /// <summary>
        /// These are plain static fields, not const, so an assignment at runtime changes the value
        /// every reader sees.
        /// </summary>
        public static string Ios = "iOS";
        public static string Android = "Android";
        public static string Windows = "Windows";
        public static string Unknown = "Unknown";
    }
}
