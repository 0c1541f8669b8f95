using System;
using System.IO;
using System.Linq;
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.PasswordManager;
using Xamarin.Forms;
using Xunit;

namespace LanroRen.Tests.Jobs
{
    [Collection("QSService")]
    public class EinstellungenTests
    {
        private const string Einstellungen = "tap \"Paul Prüfer\"";

        private readonly QSServiceFixture server;

        public EinstellungenTests(QSServiceFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void J15_SicherungAufDemServerKommtAufEinemNeuenTelefonMitFotoUndUnterschriftZurueck()
        {
            string foto, unterschrift;
            var benutzer = server.Server.Store.FindeBenutzer(QSServiceFixture.Username);
            using (var alt = new Telefon())
            {
                alt.AnmeldenUndLaden(server);
                alt.Do("tap addKontrolleButton", "tap Baustellenart", "tap 3", "tap Firma", "tap 1", "tap Ansprechpartner", "tap 1", "tap Speichern",
                    "tap kontrolleButton", "tap 1", "toggle 1.1", "toggle 1.2", "tap 1.3", "tap fotoToolbarItem", "back", "back", "back",
                    "tap zusammenfassungToolbarItem", "tap 12.Qualitätssicherung", "sign", "tap OK", "back", "back", Einstellungen, "tap backup_button");
                Assert.Contains("--- Alert: Sicherung: Sicherung von 1 Kontrollen erfolgreich abgeschlossen", alt.WarteAuf("--- Alert"));
                var kontrolle = new Datenbank<KontrolleModel>().Laden(false).Single();
                Assert.Contains(server.Server.Store.Sicherungen(benutzer), s => (string)s["KontrolleSicherungID"] == kontrolle.KontrolleSicherungID);
                foto = Path.GetFileName(Directory.GetFiles(alt.Dokumente, "*.jpg").Single());
                unterschrift = kontrolle.UnterschriftQSBild;
                Assert.True(File.Exists(Path.Combine(alt.Dokumente, unterschrift)));
            }

            using (var neu = new Telefon())
            {
                neu.AnmeldenUndLaden(server);
                neu.Do(Einstellungen, "tap restore_button");
                Assert.Contains($"Wiederherstellen von {server.Server.Store.Sicherungen(benutzer).Count} Kontrollen erfolgreich abgeschlossen", neu.WarteAuf("--- Alert"));
                Assert.Contains("1. kontrolle_yellow.png | Bauunternehmen Schmitt GmbH | Stadtwerke Kassel-Nord, Tiefbau", neu.Do("answer OK", "back"));
                Assert.True(File.Exists(Path.Combine(neu.Dokumente, foto)));
                Assert.True(File.Exists(Path.Combine(neu.Dokumente, unterschrift)));
            }
        }

        [Fact]
        public void ZZZ_Zeit()
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            using (var telefon = new Telefon())
            {
                var t0 = sw.ElapsedMilliseconds;
                telefon.AnmeldenUndLaden(server);
                var t1 = sw.ElapsedMilliseconds;
                telefon.Do(Einstellungen);
                var t2 = sw.ElapsedMilliseconds;
                telefon.Do("back", Einstellungen, "back", Einstellungen, "back", Einstellungen);
                var t3 = sw.ElapsedMilliseconds;
                Assert.Fail($"start {t0} login {t1 - t0} settings {t2 - t1} six {t3 - t2}");
            }
        }

        [Fact]
        public void J18_PasswortAendern_DasNeueGiltBeimNaechstenAnmelden()
        {
            var benutzer = server.Server.Store.FindeBenutzer(QSServiceFixture.Username);
            try
            {
                using (var telefon = new Telefon())
                {
                    telefon.AnmeldenUndLaden(server);
                    telefon.Do(Einstellungen, "tap editPassword_button", "type pwOldEntry " + QSServiceFixture.Password, "type pwNew1Entry Neues-Pw2", "type pwNew2Entry Neues-Pw2", "tap saveButton");
                    Assert.Contains("--- Alert: : Ihr Passwort wurde erfolgreich geändert.", telefon.WarteAuf("--- Alert"));
                    Assert.Contains("(Settingspage)", telefon.Do("answer OK"));
                    Assert.Equal("Neues-Pw2", DependencyService.Get<ICredentialsService>().Password);
                }
                using (var telefon = new Telefon())
                {
                    telefon.Anmelden(server);
                    Assert.Contains("--- Alert: Fehler: Ungültige Eingabe:", telefon.WarteAuf("--- Alert"));
                    telefon.Do("answer OK", "type entryPass Neues-Pw2", "tap AuthButton");
                    Assert.Contains("(BaustellenkontrolleView)", telefon.WarteAuf("Paul Prüfer"));
                }
            }
            finally
            {
                server.Server.Store.PasswortSetzen(benutzer, QSServiceFixture.Password);
            }
        }
    }
}
