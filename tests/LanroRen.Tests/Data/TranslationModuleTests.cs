/*
 * Tests TranslationModule against real rows. It writes two test languages, one label and one
 * translation per language. It then checks that texts come from the language set in
 * Settings.DefaultLanguageID after a reset, from SetLanguage by ID and from SetLanguage by name.
 * Calls go through both Trans and the string Translate extension. The finally block deletes the
 * rows, restores the previous default language and resets the module again.
 */
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.Utilites.Translation;
using LanroRen.Views.Settings;
using Xunit;

namespace LanroRen.Tests.Data
{
    public class TranslationModuleTests
    {
        public TranslationModuleTests()
        {
            TestGeraet.Vorbereiten();
        }

        [Fact]
        public void TexteKommenAusDerEingestelltenSprache()
        {
            // Fixed IDs 9201 and 9202 are used both as the language of each translation and for
            // deletion in finally.
            var deutsch = new LanguageModel { ID = 9201, Name = "Testdeutsch", Abbr = "td", Culture = "de-DE" };
            var englisch = new LanguageModel { ID = 9202, Name = "Testenglisch", Abbr = "te", Culture = "en-GB" };
            var label = new LabelModel { Bezeichnung = "LanroRen.TestBegruessung" };
            var vorher = Settings.DefaultLanguageID;
            // These stay null if an insert fails first; the cleanup then deletes ID 0 in their
            // place.
            LabelUebersetzungModel de = null, en = null;

            try
            {
                new Datenbank<LanguageModel>().HinzufügenOderErsetzen(deutsch);
                new Datenbank<LanguageModel>().HinzufügenOderErsetzen(englisch);
                new Datenbank<LabelModel>().Hinzufuegen(label);
                de = new LabelUebersetzungModel { LabelID = label.ID, LanguageID = deutsch.ID, Uebersetzung = "Guten Tag" };
                // "\\n" stores a backslash followed by n, which Trans is expected to turn into
                // Environment.NewLine, as checked below.
                en = new LabelUebersetzungModel { LabelID = label.ID, LanguageID = englisch.ID, Uebersetzung = "Good morning\\nall" };
                new Datenbank<LabelUebersetzungModel>().Hinzufuegen(de);
                new Datenbank<LabelUebersetzungModel>().Hinzufuegen(en);

                Settings.DefaultLanguageID = deutsch.ID;
                // The reset follows the settings change so the module picks up the new default
                // language.
                TranslationModule.ResetTranslationModule();
                Assert.Equal("Guten Tag", TranslationModule.Trans("LanroRen.TestBegruessung", "Hallo"));
                Assert.Equal("Guten Tag", "LanroRen.TestBegruessung".Translate());
                // A key with no translation comes back as "languageID:key", here
                // "9201:LanroRen.GibtEsNicht".
                Assert.Equal("9201:LanroRen.GibtEsNicht", "LanroRen.GibtEsNicht".Translate());

                TranslationModule.SetLanguage(englisch.ID);
                Assert.Equal("Good morning" + System.Environment.NewLine + "all", TranslationModule.Trans("LanroRen.TestBegruessung", "Hallo"));

                // "TESTDEUTSCH" differs in case from the stored name "Testdeutsch", so the lookup
                // by name is expected to ignore case.
                TranslationModule.SetLanguage("TESTDEUTSCH");
                Assert.Equal("Guten Tag", TranslationModule.GetInstance().Translate("LanroRen.TestBegruessung", "Hallo"));
            }
            finally
            {
                new Datenbank<LabelUebersetzungModel>().Loeschen(new object[] { de?.ID ?? 0, en?.ID ?? 0 });
                new Datenbank<LabelModel>().Loeschen(label.ID);
                new Datenbank<LanguageModel>().Loeschen(new object[] { deutsch.ID, englisch.ID });
                // Restoring the setting and then resetting keeps the test languages out of later
                // tests.
                Settings.DefaultLanguageID = vorher;
                TranslationModule.ResetTranslationModule();
            }
        }
    }
}
