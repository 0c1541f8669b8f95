/*
 * String extension method: a null key yields an empty string; otherwise TranslationModule.Trans
 * receives the full key and the key with any leading "LanroRen." removed.
 */
namespace LanroRen.Utilites.Translation
{
    public static class TranslationStringExtension
    {
        private const string Praefix = "LanroRen.";

        /// <summary>
        /// Übersetzt den Schlüssel in die eingestellte Sprache.
        /// </summary>
        public static string Translate(this string key)
        {
            if (key == null)
            {
                return string.Empty;
            }

            var text = key.StartsWith(Praefix) ? key.Substring(Praefix.Length) : key;
            return TranslationModule.Trans(key, text);
        }
    }
}
