/*
 * Loads the label translations for one language from the local database into a static dictionary
 * and answers lookups by key. A single shared instance is created lazily by GetInstance. The int
 * and string overloads rebuild it when the requested language differs from the loaded one, and
 * ResetTranslationModule clears it so the next call reloads. The static Trans helpers always use
 * the parameterless GetInstance, which keeps whatever language was loaded last. Missing keys come
 * back as "languageID:key" rather than as the original text.
 */
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.Views.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanroRen.Utilites.Translation
{
    public class TranslationModule
    {
        static Dictionary<string, string> _translations;

        private static TranslationModule _instance;

        private static int _languageID { get; set; }

        private static LanguageModel _languageModel { get; set; }

        public static void ResetTranslationModule()
        {
            _instance = null;
        }

        private TranslationModule(int defaultLanguage)
        {
            _languageID = defaultLanguage;
            _languageModel = new Datenbank<LanguageModel>().SingleOderDefault(l => l.LanguageID == _languageID, false);
            _translations = new Dictionary<string, string>();
            _languageID = defaultLanguage;
            _translations = new Dictionary<string, string>();

            var langtrans = new Datenbank<LanguageModel>().SingleOderDefault(l => l.LanguageID == _languageID, true);
            var labels = new Datenbank<LabelModel>().Laden(false);

            // With no matching language the dictionary stays empty, so every lookup returns the
            // "languageID:key" form.
            if (langtrans == null)
            {
                return;
            }

            // Label IDs are resolved to their Bezeichnung through the loaded label list. Only
            // entries for this language with a non-empty name are kept, and for duplicate names
            // the first one wins.
            foreach (var labeltrans in langtrans.LabelUebersetzungen)
            {
                if (labeltrans.LanguageID == _languageID)
                {
                    var key = labels.FirstOrDefault(l => l.ID == labeltrans.LabelID)?.Bezeichnung;

                    if (!string.IsNullOrEmpty(key))
                    {
                        if (!_translations.Keys.Contains(key))
                        {
                            // The stored text has each double backslash turned into one, and each
                            // literal backslash followed by n turned into a platform newline. For
                            // example, "Line1\nLine2" becomes two lines.
                            _translations.Add(key, labeltrans.Uebersetzung.Replace("\\\\", "\\").Replace("\\n", Environment.NewLine));
                        }
                    }
                }
            }
        }

        public static TranslationModule GetInstance()
        {
            if (_instance == null)
            {
                _instance = new TranslationModule(Settings.DefaultLanguageID);
            }
            return _instance;
        }

        public static TranslationModule GetInstance(int languageID)
        {
            // Rebuilds only when the language changes; asking for the current language reuses the
            // cached instance.
            if (_instance == null || languageID != _languageID)
            {
                _instance = new TranslationModule(languageID);
            }
            return _instance;
        }

        public static TranslationModule GetInstance(string language)
        {
            // The name is matched case-insensitively, and an unknown name falls back to the
            // default language from Settings. This also overwrites the shared _languageModel
            // before any rebuild happens.
            _languageModel = new Datenbank<LanguageModel>().SingleOderDefault(lang => string.Equals(lang.Name, language, StringComparison.OrdinalIgnoreCase), false);
            var langID = _languageModel?.ID ?? Settings.DefaultLanguageID;

            if (_instance == null || langID != _languageID)
            {
                _instance = new TranslationModule(langID);
            }
            return _instance;
        }

        public static void SetLanguage(int languageID)
        {
            GetInstance(languageID);
        }

        public static void SetLanguage(string language)
        {
            GetInstance(language);
        }

        public static string Trans(Type t, string key, string originalValue)
        {
            return GetInstance().Translate(t, key, originalValue);
        }

        public static string Trans(string key, string originalValue)
        {
            return GetInstance().Translate(key, originalValue);
        }

        public string Translate(Type t, string key, string originalValue)
        {
            // Type-scoped keys take the form TypeName.key. For example, key "Title" with a type
            // named LoginPage is looked up as "LoginPage.Title".
            return Translate($"{t.Name}.{key}", originalValue);
        }

        public string Translate(string key, string originalValue)
        {
            // Without a dictionary, the original text comes back prefixed with "!", for example
            // "!Save".
            if (_translations == null)
            {
                return $"!{originalValue}";
            }
            if (!_translations.Keys.Contains(key))
            {
                // An unknown key returns the language ID and the key, for example "2:Save", not
                // the original value.
                return $"{_languageID}:{key}";
            }
            return _translations[key];
        }
    }
}
