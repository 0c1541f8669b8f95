/*
 * Tests creating, keeping, copying, deleting and locking Kontrollen through the list and details
 * pages. Each test logs in through the shared QSService fixture and drives a Telefon with text
 * commands. The results are checked in the screen dump and in the KontrolleModel,
 * KontrolleRubrikModel and KontrolleKriteriumModel rows the phone stores. Neustart and reopening
 * show that changes persist.
 */
using System;
using System.Globalization;
using System.Linq;
using LanroRen.Data;
using LanroRen.Models;
using Xunit;

namespace LanroRen.Tests.Jobs
{
    [Collection("QSService")]
    public class KontrolleTests
    {
        private readonly QSServiceFixture server;

        public KontrolleTests(QSServiceFixture server)
        {
            this.server = server;
        }

        /// <summary>Logs in and creates a Kontrolle of the default Auftraggeber; Kabelverlegung has one active Firma, which is chosen by itself.</summary>
        private Telefon MitNeuerKontrolle()
        {
            return Telefon.MitNeuerKontrolle(server, "tap Baustellenart", "tap Kabelverlegung");
        }

        [Fact]
        public void NewKontrolleWithPickersIsKeptAndListedAsOpen()
        {
            // Starts without a Baustellenart so that the pickers can be tested one by one.
            using (var telefon = Telefon.MitNeuerKontrolle(server))
            {
                var screen = telefon.Do("tap Baustellenart");
                Assert.Contains("(AuswahlView)", screen);
                Assert.Contains("Rohrleitungsbau", screen);
                // The Kontrollart list depends on the Baustellenart: Sonderkontrolle is not
                // offered for Kabelverlegung.
                screen = telefon.Do("tap Kabelverlegung", "tap Kontrollart");
                Assert.Contains("Abnahmekontrolle", screen);
                Assert.DoesNotContain("Sonderkontrolle", screen);
                screen = telefon.Do("tap Regelkontrolle", "type auftragsnummerEntry 4711", "back");
                // Going back lists the new Kontrolle under Offen.
                Assert.Contains("[Offen]", screen);
                Assert.Contains("Bauunternehmen Schmitt GmbH | Stadtwerke Kassel-Nord, Kabelverlegung", screen);

                // After Neustart, the choices and the order number must come back from storage.
                telefon.Neustart();
                telefon.Do("tap Bauunternehmen Schmitt GmbH");
                screen = telefon.WarteAuf("(BaustellenDetailsView)");
                Assert.Contains("Regelkontrolle", screen);
                Assert.Contains("\"4711\"", screen);
            }
        }

        [Fact]
        public void CopyAddsTheKontrolleAgainWithTodaysDate()
        {
            using (var telefon = MitNeuerKontrolle())
            {
                var letzteWoche = DateTime.Today.AddDays(-7);
                // The date is typed as dd.MM.yyyy with the invariant culture. The copy is made
                // through the first list entry's menu.
                var screen = telefon.Do("pick datumPicker " + letzteWoche.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture), "back", "menu 1 Kopieren");
                // Splitting on the name gives one part more than its count of occurrences, so 3
                // parts mean two entries.
                Assert.Equal(2, screen.Split("Bauunternehmen Schmitt GmbH").Length - 1);

                var kontrollen = new Datenbank<KontrolleModel>().Laden(false).OrderBy(k => k.ID).ToList();
                // The original keeps last week's date, while the copy gets today's date, the same
                // Firma and the status NEW.
                Assert.Equal(new[] { letzteWoche, DateTime.Today }, kontrollen.Select(k => k.KontrolleDatum.Date));
                Assert.Equal(kontrollen[0].FirmaID, kontrollen[1].FirmaID);
                Assert.Equal("NEW", kontrollen[1].Status);
            }
        }

        [Fact]
        public void DeleteAsksAndRemovesTheKontrolle()
        {
            using (var telefon = new Telefon())
            {
                telefon.AnmeldenUndLaden(server);
                // The quickest way to get a Kontrolle, with no choices made.
                telefon.Do("tap addKontrolleButton");
                telefon.WarteAuf("(BaustellenDetailsView)");
                var screen = telefon.Do("back", "menu 1 Löschen");
                Assert.Contains("--- Alert: Löschen?: Sind Sie sicher, dass Sie die Kontrolle löschen wollen?", screen);
                // Nein keeps the entry in the list.
                screen = telefon.Do("answer Nein");
                Assert.Contains("Stadtwerke Kassel-Nord", screen);

                screen = telefon.Do("menu 1 Löschen", "answer Ja");
                Assert.DoesNotContain("Stadtwerke Kassel-Nord", screen);
                Assert.Empty(new Datenbank<KontrolleModel>().Laden(false));
            }
        }

        [Fact]
        public void ChangingTheAuftraggeberAsksThenResetsChoicesAndRatings()
        {
            using (var telefon = MitNeuerKontrolle())
            {
                var kontrolle = new Datenbank<KontrolleModel>().Laden(false).Single();
                // A Rubrik and a criterion are written directly, so there is a rating that must be
                // reset.
                var rubrik = new KontrolleRubrikModel { KontrolleID = kontrolle.ID, BewertungsRubrikID = 1 };
                new Datenbank<KontrolleRubrikModel>().Hinzufuegen(rubrik);
                new Datenbank<KontrolleKriteriumModel>().Hinzufuegen(new KontrolleKriteriumModel { KontrolleRubrikID = rubrik.ID, BewertungsKriteriumID = 1 });

                var screen = telefon.Do("tap Auftraggeber");
                // Changing the Auftraggeber first warns that the choices depend on it.
                Assert.Contains("Wenn Sie einen neuen Auftraggeber auswählen", screen);
                screen = telefon.Do("answer Nein");
                Assert.Contains("Kabelverlegung", screen);

                // After Ja and the new Auftraggeber, the Baustellenart and Firma are cleared and
                // every rating row is deleted.
                screen = telefon.Do("tap Auftraggeber", "answer Ja", "tap Netzbau Fulda-Werra");
                Assert.DoesNotContain("Kabelverlegung", screen);
                Assert.DoesNotContain("Bauunternehmen Schmitt GmbH", screen);
                Assert.Empty(new Datenbank<KontrolleRubrikModel>().Laden(false));
                Assert.Empty(new Datenbank<KontrolleKriteriumModel>().Laden(false));

                screen = telefon.Do("tap kontrolleButton");
                // Without a Baustellenart, the rating page cannot open.
                Assert.Contains("--- Alert: Warnung: Bitte wählen Sie zuerst eine Baustellenart aus!", screen);
            }
        }

        [Fact]
        public void TransferredKontrolleCanNeitherBeDeletedNorChanged()
        {
            using (var telefon = new Telefon())
            {
                telefon.AnmeldenUndLaden(server);
                // A transferred Kontrolle with a PageAddress is inserted directly; "refresh" shows
                // it, with no Löschen in its menu.
                new Datenbank<KontrolleModel>().Hinzufuegen(new KontrolleModel { AuftraggeberID = 1, BaustellenArtID = 1, FirmaID = 1, KontrolleDatum = DateTime.Now, Uebertragen = true, PageAddress = "QS-1" });
                var screen = telefon.Do("refresh");
                Assert.Contains("Bauunternehmen Schmitt GmbH", screen);
                Assert.DoesNotContain("Löschen", screen);

                telefon.Do("tap Bauunternehmen Schmitt GmbH");
                // Its fields are disabled, and the rating page refuses to open.
                Assert.Contains("Entry#auftragsnummerEntry []: \"\" (disabled)", telefon.WarteAuf("(BaustellenDetailsView)"));
                screen = telefon.Do("tap kontrolleButton");
                Assert.Contains("--- Alert: Warnung: Diese Funktion ist bei übertragenen Kontrollen nicht verfügbar.", screen);
            }
        }
    }
}
