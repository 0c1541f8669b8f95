/*
 * End-to-end tests of login, start and refresh. Each test drives a simulated phone (Telefon)
 * against the test QS service held by the shared QSServiceFixture. The phone is driven with text
 * commands through Do, and assertions run on the returned screen text and on the local database.
 * AnmeldenUndLaden logs in and returns the list screen; WarteAuf returns the screen once the given
 * text is shown; Neustart starts the app again on the same data. The assembly runs these tests one
 * after the other, which the shared server and process state need.
 */
using System;
using System.Linq;
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.PasswordManager;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace LanroRen.Tests.Jobs
{
    /// <summary>
    /// xUnit creates the fixture once for the "QSService" collection and passes it to the
    /// constructor of every test class in that collection.
    /// </summary>
    [Collection("QSService")]
    public class AnmeldungTests
    {
        private readonly QSServiceFixture server;

        public AnmeldungTests(QSServiceFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Single makes the test fail unless there is exactly one LastUpdate row. The tests detect
        /// a finished refresh by this value changing.
        /// </summary>
        private static string LetzteAktualisierung()
        {
            return new Datenbank<AppInfoModel>().Laden(a => a.AppInfoKey == AppInfoModel.AppInfoKeys.LastUpdate, false).Single().AppInfoValue;
        }

        /// <summary>
        /// Inserts a Kontrolle straight into the local database, dated tageAlt days back and bound
        /// to user 7 and to ID 1 for Auftraggeber, BaustellenArt and Firma.
        /// </summary>
        private static KontrolleModel Kontrolle(int tageAlt, bool uebertragen, string pageAddress = null)
        {
            var kontrolle = new KontrolleModel { AuftraggeberID = 1, BaustellenArtID = 1, FirmaID = 1, MitarbeiterID = 7, KontrolleDatum = DateTime.Now.AddDays(-tageAlt), Uebertragen = uebertragen, PageAddress = pageAddress };
            new Datenbank<KontrolleModel>().Hinzufuegen(kontrolle);
            return kontrolle;
        }

        [Fact]
        public void LoginDownloadsTheMasterDataAndShowsTheList()
        {
            using (var telefon = new Telefon())
            {
                var screen = telefon.AnmeldenUndLaden(server);
                Assert.Contains("(BaustellenkontrolleView)", screen);
                Assert.Contains("Paul Prüfer", screen);
                var benutzer = server.Server.Store.FindeBenutzer(QSServiceFixture.Username);
                // The local counts must equal what the server store lists for the logged-in user,
                // so the download has to be complete rather than just non-empty.
                Assert.Equal(server.Server.Store.Liste("KriterienKatalog", benutzer).Count, new Datenbank<KriterienKatalogModel>().Laden(false).Count());
                Assert.Equal(server.Server.Store.Liste("LabelUebersetzung", benutzer).Count, new Datenbank<LabelUebersetzungModel>().Laden(false).Count());
                Assert.Equal(new[] { 1, 2 }, new Datenbank<AuftraggeberModel>().Laden(false).Select(a => a.ID).OrderBy(i => i));
            }
        }

        [Fact]
        public void RestartOpensTheListDirectly()
        {
            using (var telefon = new Telefon())
            {
                telefon.AnmeldenUndLaden(server);
                // a Kontrolle of an earlier version without Auftraggeber, before the user's record is there again
                new Datenbank<KontrolleModel>().Hinzufuegen(new KontrolleModel { MitarbeiterID = 7, KontrolleDatum = DateTime.Now });
                // The Mitarbeiter table is emptied before the restart, yet the screen is still
                // expected to show the user name.
                new Datenbank<MitarbeiterModel>().AlleLoeschen();
                telefon.Neustart();
                var screen = telefon.WarteAuf("Paul Prüfer");
                Assert.Contains("(BaustellenkontrolleView) ===", screen);
                Assert.Contains("Paul Prüfer", screen);
                Assert.Contains("Aktualisiert:", screen);
            }
        }

        [Fact]
        public void RefreshDownloadsAgain()
        {
            using (var telefon = new Telefon())
            {
                telefon.AnmeldenUndLaden(server);
                var vorher = LetzteAktualisierung();
                new Datenbank<FirmaModel>().AlleLoeschen();

                telefon.Do("tap init_button");
                // RunUntil keeps the main loop running for up to 30 seconds until LastUpdate
                // differs from the value before the tap.
                Assert.True(MainLoop.RunUntil(() => LetzteAktualisierung() != vorher, TimeSpan.FromSeconds(30)));
                // The Firma table was emptied above, so 3 rows here can only come from the new
                // download.
                Assert.Equal(3, new Datenbank<FirmaModel>().Laden(false).Count());
                var datum = LanroRen.Utilites.KontrolleTransferHelper.GetLastUpdateDateInfoString();
                Assert.Contains(datum, telefon.WarteAuf(datum));
            }
        }

        [Fact]
        public void ListShowsOpenAndTransferredKontrollenUserAndConnectivity()
        {
            using (var telefon = new Telefon())
            {
                telefon.AnmeldenUndLaden(server);
                Kontrolle(1, false);
                Kontrolle(2, true, "2026-00042");

                telefon.Do("refresh");
                // The green signal icon is awaited so the connectivity display is part of the
                // screen that gets checked.
                var screen = telefon.WarteAuf("Signal_gruen_klein.png");
                var offen = screen.IndexOf("[Offen]");
                var uebertragen = screen.IndexOf("[Übertragen]");
                // The [Offen] section must come before [Übertragen]; the screen text is the
                // failure message.
                Assert.True(offen > 0 && uebertragen > offen, screen);
                Assert.Contains("1. kontrolle_yellow.png | Bauunternehmen Schmitt GmbH | Stadtwerke Kassel-Nord, Tiefbau", screen);
                // Searching only after the [Übertragen] header checks that the transferred
                // Kontrolle shows its PageAddress in that section.
                Assert.Contains("| 2026-00042", screen.Substring(uebertragen));
                Assert.Contains("Paul Prüfer", screen);
            }
        }

        [Fact]
        public void StartDeletesTransferredKontrollenOlderThanTheInterval()
        {
            using (var telefon = new Telefon())
            {
                telefon.AnmeldenUndLaden(server);
                // Ages 31 and 29 days bracket the interval. The 31-day transferred Kontrolle must
                // be gone after the restart, the 29-day one kept, and the 60-day open one kept
                // because it was not transferred.
                Kontrolle(31, true, "2026-00001");
                var neu = Kontrolle(29, true, "2026-00002");
                var offen = Kontrolle(60, false);

                telefon.Neustart();

                var screen = telefon.WarteAuf("2026-00002");
                Assert.DoesNotContain("2026-00001", screen);
                Assert.Contains("2026-00002", screen);
                Assert.Equal(new[] { neu.ID, offen.ID }, new Datenbank<KontrolleModel>().Laden(false).Select(k => k.ID).OrderBy(i => i));
            }
        }

        [Fact]
        public void WrongPasswordOrUnreachableServerShowsTheMessageAndStoresNothing()
        {
            using (var telefon = new Telefon())
            {
                // First failure: a wrong password keeps the LoginView and shows an invalid-input
                // alert.
                telefon.Anmelden(server, "falsch!");
                var screen = telefon.WarteAuf("--- Alert");
                Assert.Contains("(LoginView)", screen);
                Assert.Contains("--- Alert: Fehler: Ungültige Eingabe:", screen);

                // Second failure: after the alert is confirmed, port 9 on localhost is entered as
                // the server, and the expected alert reports no network connection.
                telefon.Do("answer OK", "type entryWebService http://127.0.0.1:9/", "type entryPass " + QSServiceFixture.Password, "tap AuthButton");
                screen = telefon.WarteAuf("--- Alert");
                Assert.Contains("(LoginView)", screen);
                Assert.Contains("--- Alert: Netzwerk nicht verbunden.", screen);

                // After both failures nothing may be stored: no credentials, no Mitarbeiter and no
                // AppInfo rows.
                Assert.False(DependencyService.Get<ICredentialsService>().HasCredentials());
                Assert.Empty(new Datenbank<MitarbeiterModel>().Laden(false));
                Assert.Empty(new Datenbank<AppInfoModel>().Laden(false));
            }
        }

        [Fact]
        public void RefreshLogsInAgainWhenTheServerNoLongerKnowsTheToken()
        {
            using (var telefon = new Telefon())
            {
                telefon.AnmeldenUndLaden(server);
                var vorher = LetzteAktualisierung();
                var token = DependencyService.Get<ICredentialsService>().Token;
                // The token is expired on the server a minute ago while the phone still holds it.
                // The refresh is then expected to log in again and store a token with a new
                // TokenId.
                server.Server.Store.FindeToken(token.TokenId.ToString()).ExpiryDateTime = DateTime.UtcNow.AddMinutes(-1);

                telefon.Do("tap init_button");
                Assert.True(MainLoop.RunUntil(() => LetzteAktualisierung() != vorher, TimeSpan.FromSeconds(30)));
                Assert.NotEqual(token.TokenId, DependencyService.Get<ICredentialsService>().Token.TokenId);
            }
        }
    }
}
