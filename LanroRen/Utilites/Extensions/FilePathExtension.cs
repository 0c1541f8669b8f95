using System;
using System.IO;

namespace LanroRen.Utilites.Extensions
{
    public static class FilePathExtension
    {
        /// <summary>
        /// Gibt den gültigen Pfad einer gespeicherten Unterschrift zurück (siehe <see cref="ToCorrectFilePath"/>).
        /// </summary>
        public static string ToCorrectFilePathSigniture(this string pfad)
        {
            return ToCorrectFilePath(pfad);
        }

        /// <summary>
        /// Gibt den gültigen Pfad eines gespeicherten Fotos zurück (siehe <see cref="ToCorrectFilePath"/>).
        /// </summary>
        public static string ToCorrectFilePathPicture(this string pfad)
        {
            return ToCorrectFilePath(pfad);
        }

        /// <summary>
        /// Ein gespeicherter Pfad kann nach einer Neuinstallation oder Wiederherstellung auf einen anderen Ordner zeigen:
        /// existiert die Datei dort nicht, liegt sie unter ihrem Namen im persönlichen Ordner des Geräts.
        /// </summary>
        private static string ToCorrectFilePath(string pfad)
        {
            // Null, blank or existing paths are returned unchanged.
            if (string.IsNullOrWhiteSpace(pfad) || File.Exists(pfad))
            {
                return pfad;
            }

            // Backslashes are converted first so that GetFileName also finds the name on platforms
            // that split only at '/', e.g. "C:\a\b.jpg" gives "b.jpg".
            var dateiName = Path.GetFileName(pfad.Replace('\\', '/'));
            // This path is not checked, so the returned file may still not exist.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), dateiName);
        }
    }
}
