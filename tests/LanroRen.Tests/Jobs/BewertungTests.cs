/*
 * Tests the rating page of a Kontrolle. Baustelle.KontrolleZumBewerten logs in once, builds a
 * fresh phone on that folder for each test, writes a Kontrolle with its header and one
 * Ansprechpartner straight into the database, and then opens its rating page. The tests toggle
 * criterion switches by their numbers, read the screen, and then check the stored
 * KontrolleRubrikModel and KontrolleKriteriumModel rows, the note file rows and the photo files in
 * Dokumente.
 */
using System;
using System.IO;
using System.Linq;
using LanroRen.Data;
using LanroRen.Models;
using Xunit;

namespace LanroRen.Tests.Jobs
{
    /// <summary>A phone that has logged in once, with a new Kontrolle whose header is filled in (Rohrleitungsbau: three Rubriken), open at its rating page.</summary>
    internal static class Baustelle
    {
        /// <summary>
        /// Folder of the phone that did the login and master-data download. It is static, so that
        /// costly step runs once per test run and later phones are built on this folder.
        /// </summary>
        private static string angemeldetesGeraet;

        public static Telefon KontrolleZumBewerten(QSServiceFixture server)
        {
            if (angemeldetesGeraet == null)
            {
                using (var telefon = new Telefon())
                {
                    telefon.AnmeldenUndLaden(server);
                    angemeldetesGeraet = telefon.Ordner;
                }
            }
            // Each call gets a new Telefon on the logged-in folder; the caller disposes it.
            var neu = new Telefon(angemeldetesGeraet);
            // The rows are written directly and bypass the UI, so the IDs must exist in the
            // downloaded master data.
            var kontrolle = new KontrolleModel
            {
                AuftraggeberID = 1, BaustellenArtID = 3, FirmaID = 3, KontrollArtID = 2, VerrechnungsPositionID = 2, MitarbeiterID = 7, KontrolleDatum = DateTime.Now,
                AuftragsNummer = "4711", Arbeitsverantwortlicher = "Hans Meier", Baumassnahme = "Kanal Nord", Strasse = "Hauptstr. 1", OrtPlz = "34117", OrtName = "Kassel"
            };
            new Datenbank<KontrolleModel>().Hinzufuegen(kontrolle);
            // This reads kontrolle.ID after Hinzufuegen, so Hinzufuegen must set the new ID on the
            // model.
            new Datenbank<KontrolleAnsprechpartnerModel>().Hinzufuegen(new KontrolleAnsprechpartnerModel { KontrolleID = kontrolle.ID, AnsprechpartnerID = 1 });
            // "refresh" is needed so that the list shows the Kontrolle that was inserted behind
            // the app's back.
            neu.Do("refresh", "tap Rohrleitungsbau");
            neu.WarteAuf("(BaustellenDetailsView)");
            neu.Do("tap kontrolleButton");
            return neu;
        }
    }

    [Collection("QSService")]
    public class BewertungTests
    {
        /// <summary>
        /// Quoted because the switch label contains a space.
        /// </summary>
        private const string Abschliessen = "toggle \"Rubrik abgearbeitet\"";

        private readonly QSServiceFixture server;

        public BewertungTests(QSServiceFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Criterion row with the lowest ID. Each test creates one Kontrolle, so this is the first
        /// criterion that was rated.
        /// </summary>
        private static KontrolleKriteriumModel ErstesKriterium() => new Datenbank<KontrolleKriteriumModel>().Laden(false).OrderBy(k => k.ID).First();

        [Fact]
        public void J7_RubrikMitMangelWirdRotOhneMangelGruen()
        {
            using (var telefon = Baustelle.KontrolleZumBewerten(server))
            {
                // Do with no commands only returns the current screen.
                var screen = telefon.Do();
                Assert.Contains("[1. Verkehrssicherung]", screen);
                Assert.Contains("1. rubrik_yellow.png | 1.1. Absperrung", screen);
                Assert.Contains("3. rubrik_yellow.png | 3.1. Unterlagen vor Ort", screen);

                screen = telefon.Do("tap 1");
                Assert.Contains("1. 001. | Absperrschranken vollständig und standsicher | 5.0", screen);
                // The Mangel switch 1.2 stays disabled until criterion 1.1 is marked as checked.
                Assert.Contains("1.2 Switch: off (disabled)", screen);
                // Rubrik 1 gets a checked criterion with a Mangel and is closed, which makes it
                // red. Rubrik 2 only gets a checked criterion, which makes it green. Rubrik 3 is
                // untouched and stays yellow.
                screen = telefon.Do("toggle 1.1", "toggle 1.2", Abschliessen, "tap 2", "toggle 1.1", Abschliessen);
                Assert.Contains("1. rubrik_red.png | 1.1. Absperrung", screen);
                Assert.Contains("2. rubrik_green.png | 1.2. Beschilderung", screen);
                Assert.Contains("3. rubrik_yellow.png | 3.1. Unterlagen vor Ort", screen);

                // a Mangel after reopening shows the Rubrik open again, so that one toggle closes it
                Assert.Matches(@"Rubrik abgearbeitet\s+Switch: off", telefon.Do("tap 2", "toggle 1.2"));
                Assert.Contains("2. rubrik_red.png | 1.2. Beschilderung", telefon.Do(Abschliessen));

                var mangel = ErstesKriterium();
                // Compares both flags in one tuple: checked and Mangel.
                Assert.Equal((1, 1), (mangel.PruefFlag, mangel.MaengelFlag));
                Assert.NotNull(mangel.MaengelDatum);
                // PruefFlag of each Rubrik in ID order: the first two are closed and the third is
                // not, giving 1, 1, 0.
                Assert.Equal(new short[] { 1, 1, 0 }, new Datenbank<KontrolleRubrikModel>().Laden(false).OrderBy(r => r.ID).Select(r => r.PruefFlag));
            }
        }

        [Fact]
        public void J8_NotizMitFotoBleibtNachVerlassenUndWiederOeffnenDerKontrolle()
        {
            using (var telefon = Baustelle.KontrolleZumBewerten(server))
            {
                var screen = telefon.Do("tap 1", "toggle 1.1", "tap 1.3", "type noteEditor Schranke fehlt", "tap fotoToolbarItem");
                // The photo lands as a .jpg in Dokumente; Single fails if there is none or more
                // than one.
                var foto = Directory.GetFiles(telefon.Dokumente, "*.jpg").Single();
                Assert.Contains("1. " + foto, screen);

                // Leaves the note and the pages behind it, then reopens the Kontrolle, so the note
                // and photo must come from storage.
                screen = telefon.Do("back", "back", "back", "tap kontrolleButton", "tap 1");
                // edit.png on button 1.3 means notes exist; ic_add.png means there are none.
                Assert.Contains("1.3 Button: [edit.png]", screen);
                screen = telefon.Do("tap 1.3");
                Assert.Contains("Editor#noteEditor []: \"Schranke fehlt\"", screen);
                Assert.Contains("1. " + foto, screen);
            }
        }

        [Fact]
        public void J9_AllgemeineNotizUndInterneBemerkungBleibenErhalten()
        {
            using (var telefon = Baustelle.KontrolleZumBewerten(server))
            {
                telefon.Do("type \"Allgemeine Notizen\" Zufahrt eng", "back", "type interneBemerkungEditor Bauleiter informiert", "back");
                // After Neustart, both texts must come from storage.
                telefon.Neustart();
                telefon.Do("tap Rohrleitungsbau");
                var screen = telefon.WarteAuf("(BaustellenDetailsView)");
                Assert.Contains("Editor#interneBemerkungEditor []: \"Bauleiter informiert\"", screen);
                Assert.Contains("Editor []: \"Zufahrt eng\"", telefon.Do("tap kontrolleButton"));
            }
        }

        [Fact]
        public void VorhandeneNotizen_PruefbarAusOderMangelFragtNach_NeinBehaeltSie_JaLoeschtNotizUndFoto()
        {
            using (var telefon = Baustelle.KontrolleZumBewerten(server))
            {
                telefon.Do("tap 1", "toggle 1.1", "tap 1.3", "type noteEditor Schranke fehlt", "tap fotoToolbarItem", "back");
                var foto = Directory.GetFiles(telefon.Dokumente, "*.jpg").Single();
                const string Frage = "Es sind Notizen vorhanden. Sollen diese gelöscht werden? [Ja] [Nein]";
                // Unchecking a criterion that has notes asks first.
                Assert.Contains(Frage, telefon.Do("toggle 1.1"));
                Assert.Contains("1.3 Button: [edit.png]", telefon.Do("answer Nein", "toggle 1.1"));
                // Switching the criterion's Mangel switch on asks in the same way.
                Assert.Contains(Frage, telefon.Do("toggle 1.2"));
                Assert.Contains("1.3 Button: [edit.png]", telefon.Do("answer Nein"));

                // This time Ja is answered, which deletes the notes; the final toggle checks the
                // criterion again so that its button shows.
                var screen = telefon.Do("toggle 1.1", "answer Ja", "toggle 1.1");
                Assert.Contains("1.3 Button: [ic_add.png]", screen);
                // Deleting removes the photo file, its note file row and the note text itself.
                Assert.False(File.Exists(foto));
                Assert.Empty(new Datenbank<KontrolleKriteriumNoteFileModel>().Laden(false));
                Assert.Equal("", ErstesKriterium().Note);
            }
        }
    }
}
