/*
 * Tests the Zusammenfassung and transfer of a rated Kontrolle against the in-process QS service.
 * The flows covered are signing, backup, a successful transfer, rejection of incomplete
 * Kontrollen, cancelling a stalled transfer, a photo that vanishes mid-upload, and a withdrawn
 * Auftraggeber. The helpers write the rating straight into the app's local tables and then drive
 * the UI with Telefon commands. Assertions read the screen text, the stored KontrolleModel, and
 * the service's store and data folder. Funkloch relays the phone's traffic to the service and
 * holds back signature uploads until it is opened, so a test can act while a transfer is running.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.PasswordManager;
using LanroRen.Utilites;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace LanroRen.Tests.Jobs
{
    [Collection("QSService")]
    public class UebertragungTests
    {
        /// <summary>The bytes of the photo on the Mangel.</summary>
        private static readonly byte[] Foto = { 0xFF, 0xD8, 0xFF, 0xD9 };

        private readonly QSServiceFixture server;

        /// <summary>
        /// The service's own object for the test user; one test edits its AuftraggeberIDs directly.
        /// </summary>
        private readonly QSService.Benutzer benutzer;

        public UebertragungTests(QSServiceFixture server)
        {
            this.server = server;
            benutzer = server.Server.Store.FindeBenutzer(QSServiceFixture.Username);
        }

        /// <summary>The phone's way to QSService through a dead spot: uploads of signatures wait there while it is closed.</summary>
        private sealed class Funkloch : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free loopback port; Url reads the port back once the
            /// listener has started.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            /// <summary>
            /// Starts unset, so every chunk carrying the AddUnterschrift path blocks until Set;
            /// after that the gate stays open for later uploads.
            /// </summary>
            public ManualResetEventSlim Offen { get; } = new ManualResetEventSlim(false);

            public string Url => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";

            public Funkloch(string ziel)
            {
                listener.Start();
                // Runs until listener.Stop makes AcceptTcpClientAsync throw, which ends this task.
                Task.Run(async () =>
                {
                    while (true)
                    {
                        var telefon = await listener.AcceptTcpClientAsync();
                        var dienst = new TcpClient();
                        // Each phone connection gets its own connection to the service; only the
                        // port is taken from ziel, and the host is always loopback.
                        await dienst.ConnectAsync(IPAddress.Loopback, new Uri(ziel).Port);
                        // One pump per direction; only the phone-to-service direction is checked
                        // for signature uploads.
                        _ = Weiter(telefon.GetStream(), dienst.GetStream(), true);
                        _ = Weiter(dienst.GetStream(), telefon.GetStream(), false);
                    }
                });
            }

            private async Task Weiter(Stream von, Stream nach, bool anfragen)
            {
                var puffer = new byte[65536];
                int n;
                // Copies until the other side closes, when ReadAsync returns 0.
                while ((n = await von.ReadAsync(puffer, 0, puffer.Length)) > 0)
                {
                    // The request path is ASCII, so decoding the chunk is enough to spot it. Wait
                    // blocks only this pump, so the chunk is held back and not dropped.
                    if (anfragen && Encoding.ASCII.GetString(puffer, 0, n).Contains("/api/Kontrolle/AddUnterschrift"))
                    {
                        Offen.Wait();
                    }
                    await nach.WriteAsync(puffer, 0, n);
                }
            }

            /// <summary>Lets waiting uploads through and waits until the transfer has ended.</summary>
            public void Dispose()
            {
                // Set has to come first: uploads still held would keep Transfering true, and
                // RunUntil would only give up after 20 seconds.
                Offen.Set();
                MainLoop.RunUntil(() => !KontrolleTransferHelper.GetInstance().Transfering, TimeSpan.FromSeconds(20));
                listener.Stop();
            }
        }

        /// <summary>Stores the rating as the rating page does (all Rubriken closed, 1.1.001 a Mangel with note and photo) and opens the Zusammenfassung.</summary>
        private Telefon ZusammenfassungEinerBewertetenKontrolle()
        {
            // The rating is written to the local tables instead of tapped in. The criterion with
            // the lowest ID becomes the Mangel.
            var telefon = Baustelle.KontrolleZumBewerten(server);
            RubrikenAbschliessen();
            var mangel = new Datenbank<KontrolleKriteriumModel>().Laden(false).OrderBy(k => k.ID).First();
            (mangel.PruefFlag, mangel.MaengelFlag, mangel.MaengelDatum, mangel.Note) = (1, 1, DateTime.Now, "Schranke fehlt");
            new Datenbank<KontrolleKriteriumModel>().Update(mangel);
            // The photo lives in the device's Documents folder and is named after the criterion
            // ID, e.g. ID 7 gives "7_foto.jpg".
            var foto = new KontrolleKriteriumNoteFileModel { KontrolleKriteriumID = mangel.ID, File = Path.Combine(telefon.Dokumente, mangel.ID + "_foto.jpg") };
            File.WriteAllBytes(foto.File, Foto);
            new Datenbank<KontrolleKriteriumNoteFileModel>().Hinzufuegen(foto);
            // "back" leaves the rating page, so the summary opens from the detail view and shows
            // the rows changed above.
            telefon.Do("back", "tap zusammenfassungToolbarItem");
            return telefon;
        }

        /// <summary>
        /// Sets PruefFlag to 1 on every Rubrik in the app's open database, which passes the app's
        /// "all Rubriken closed" check.
        /// </summary>
        private static void RubrikenAbschliessen()
        {
            foreach (var rubrik in new Datenbank<KontrolleRubrikModel>().Laden(false))
            {
                rubrik.PruefFlag = 1;
                new Datenbank<KontrolleRubrikModel>().Update(rubrik);
            }
        }

        private static string Unterschreiben(Telefon telefon, string wer)
        {
            // Takes the number in front of ". Durchsprache" on the current screen and taps e.g.
            // "3.Qualitätssicherung", signs, and confirms.
            var zeile = Regex.Match(telefon.Do(), @"(\d+)\. Durchsprache").Groups[1].Value;
            return telefon.Do($"tap {zeile}.{wer}", "sign unterschriftPad", "tap OK");
        }

        /// <summary>
        /// The Kontrolle with the lowest ID, read again on each call so it shows the latest save.
        /// </summary>
        private static KontrolleModel Gespeichert() => new Datenbank<KontrolleModel>().Laden(false).OrderBy(k => k.ID).First();

        /// <summary>
        /// Loads the Kontrolle at pageAddress from the service store as the test user and keeps
        /// only its metadata, e.g. "Status".
        /// </summary>
        private JsonObject Meta(string pageAddress)
        {
            server.Server.Store.LadeKontrolle(pageAddress, benutzer, out var meta);
            return meta;
        }

        [Fact]
        public void J10_ZusammenfassungZeigtMangelUndNotizenUndNimmtBeideUnterschriften()
        {
            using (var telefon = ZusammenfassungEinerBewertetenKontrolle())
            {
                var screen = telefon.Do();
                Assert.Contains("1.1.001 | Absperrschranken vollständig und standsicher | 5.0", screen);
                Assert.Contains("zu 1.1.001:  Schranke fehlt", screen);
                // Before any signature, both signature cells show empty.png; after the second
                // signature both show "stream".
                Assert.Contains("empty.png | empty.png", screen);

                Unterschreiben(telefon, "Qualitätssicherung");
                Assert.Contains("stream | stream", Unterschreiben(telefon, "Arbeitsverantwortlicher"));
                telefon.Do("back");
                // Read after leaving the summary: both flags -1, an AV date, and signature files
                // whose first byte is 0x89.
                var kontrolle = Gespeichert();
                Assert.Equal((short)-1, kontrolle.UnterschriftQSFlag);
                Assert.Equal((short)-1, kontrolle.UnterschriftAVFlag);
                Assert.NotNull(kontrolle.UnterschriftAVDatum);
                Assert.Equal(0x89, File.ReadAllBytes(Path.Combine(telefon.Dokumente, kontrolle.ID + "_QS"))[0]);
                Assert.Equal(0x89, File.ReadAllBytes(Path.Combine(telefon.Dokumente, kontrolle.ID + "_AV"))[0]);
            }
        }

        [Fact]
        public void J11_VollstaendigeKontrolleKommtMitUnterschriftenUndFotoBeimServerAn()
        {
            using (var telefon = ZusammenfassungEinerBewertetenKontrolle())
            {
                Unterschreiben(telefon, "Qualitätssicherung");
                Unterschreiben(telefon, "Arbeitsverantwortlicher");
                // The backup is started from the user page reached through "Paul Prüfer".
                telefon.Do("back", "back", "tap \"Paul Prüfer\"", "tap backup_button");
                telefon.WarteAuf("--- Alert: Sicherung");
                var sicherungID = Gespeichert().KontrolleSicherungID;
                // The service must hold a backup with the KontrolleSicherungID the app stored
                // locally.
                Assert.Contains(server.Server.Store.Sicherungen(benutzer), s => (string)s["KontrolleSicherungID"] == sicherungID);

                telefon.Do("answer OK", "back", "tap Rohrleitungsbau");
                telefon.WarteAuf("(BaustellenDetailsView)");
                // Tapping Übertragen first asks whether the report also goes to the Auftraggeber;
                // okButton confirms.
                Assert.Contains("Kontrollbericht auch an den Auftraggeber übertragen?", telefon.Do("tap zusammenfassungToolbarItem", "tap Übertragen"));
                telefon.Do("tap okButton");
                var screen = telefon.WarteAuf("--- Alert");
                Assert.Contains("--- Alert: Übertragen: Die Kontrolle Rohrleitungsbau der Firma Rohrbau Hoffmann AG vom", screen);
                Assert.Contains("wurde erfolgreich übertragen.", screen);

                telefon.Do("answer OK");
                screen = telefon.WarteAuf("[Übertragen]");
                var kontrolle = Gespeichert();
                Assert.Contains("[Übertragen]", screen);
                Assert.Contains("1. kontrolle_red_dimmed.png | Rohrbau Hoffmann AG | Stadtwerke Kassel-Nord, Rohrleitungsbau", screen);
                Assert.Contains(kontrolle.PageAddress, screen);
                // AnzahlMaengel is 1 from the single Mangel set up by the helper.
                Assert.Equal(("TRANSFERRED", 1), (kontrolle.Status, kontrolle.AnzahlMaengel));
                Assert.Equal("TRANSFERRED", (string)Meta(kontrolle.PageAddress)["Status"]);
                var ordner = Path.Combine(server.DataFolder, "kontrollen", kontrolle.PageAddress);
                // The service's folder is named by PageAddress and must hold both signatures and
                // the photo under Bilder.
                Assert.All(new[] { "Unterschrift_QS.png", "Unterschrift_AV.png", Path.Combine("Bilder", "1_foto.jpg") }, d => Assert.True(File.Exists(Path.Combine(ordner, d)), d));
                Assert.Contains("Schranke fehlt", File.ReadAllText(Path.Combine(ordner, "kontrolle.json")));
                // Exactly one local backup row, holding the note and the photo bytes as Base64.
                var lokaleSicherung = new Datenbank<LocalBackupModel>().Laden(false).Single().Json;
                Assert.Contains("Schranke fehlt", lokaleSicherung);
                Assert.Contains(Convert.ToBase64String(Foto), lokaleSicherung);
                // After a successful transfer the service no longer lists the earlier backup.
                Assert.DoesNotContain(server.Server.Store.Sicherungen(benutzer), s => (string)s["KontrolleSicherungID"] == sicherungID);
            }
        }

        [Fact]
        public void UnvollstaendigeKontrolleWirdMitDerMeldungAbgelehntUndNichtsUebertragen()
        {
            using (var telefon = Baustelle.KontrolleZumBewerten(server))
            {
                var kontrollen = Path.Combine(server.DataFolder, "kontrollen");
                // The service's folder may not exist before the first transfer, so it counts as 0.
                var vorher = Directory.Exists(kontrollen) ? Directory.GetDirectories(kontrollen).Length : 0;
                var screen = telefon.Do("back", "tap zusammenfassungToolbarItem", "tap Übertragen", "tap okButton");
                Assert.Contains("--- Alert: Warnung: Bitte schließen Sie erst alle Rubriken in dieser Kontrolle ab!", screen);

                telefon.Do("answer OK", "back");
                RubrikenAbschliessen();
                screen = telefon.Do("tap zusammenfassungToolbarItem", "tap Übertragen", "tap okButton");
                Assert.Contains("--- Alert: Warnung: Bitte unterschreiben Sie die Kontrolle zuerst!", screen);

                telefon.Do("answer OK", "back");
                Assert.NotEqual("IN_TRANSFER", Gespeichert().Status);
                Assert.False(Gespeichert().Uebertragen);
                Assert.Empty(new Datenbank<LocalBackupModel>().Laden(false));
                Assert.Equal(vorher, Directory.Exists(kontrollen) ? Directory.GetDirectories(kontrollen).Length : 0);
            }
        }

        [Fact]
        public void J12_AbgebrocheneUebertragungEndetAlsNeuUndDerServerErfaehrtEs()
        {
            using (var netz = new Funkloch(server.Url))
            using (var telefon = ZusammenfassungEinerBewertetenKontrolle())
            {
                // Changing the URL after login sends later calls through the relay, so the
                // signature upload stalls and the transfer stays open.
                DependencyService.Get<ICredentialsService>().URL = netz.Url;
                Unterschreiben(telefon, "Qualitätssicherung");
                telefon.Do("back", "back", "tap addKontrolleButton", "back", "tap Rohrleitungsbau");
                telefon.WarteAuf("(BaustellenDetailsView)");
                var screen = telefon.Do("tap zusammenfassungToolbarItem", "tap Übertragen", "tap okButton");
                // The list row shows exactly one progress marker with a percentage.
                Assert.Matches(@"Rohrleitungsbau \| [^|]+ \| 🔄 \d+ %", screen);
                Assert.Single(Regex.Matches(screen, "🔄"));
                var pageAddress = Gespeichert().PageAddress;
                Assert.Equal("IN_TRANSFER", (string)Meta(pageAddress)["Status"]);

                telefon.Do("tap Rohrleitungsbau");
                telefon.WarteAuf("(BaustellenDetailsView)");
                telefon.Do("tap zusammenfassungToolbarItem", "tap \"Übertragung abbrechen\"");
                // The gate opens only after the cancel, so the held upload finishes and the
                // service has to set the status back to NEW.
                netz.Offen.Set();
                MainLoop.RunUntil(() => (string)Meta(pageAddress)["Status"] == "NEW", TimeSpan.FromSeconds(20));
                Assert.Equal("NEW", (string)Meta(pageAddress)["Status"]);

                screen = telefon.Do("tap \"Übertragung abbrechen\"", "back", "back");
                var kontrolle = Gespeichert();
                // On the phone the Kontrolle is back to NEW, not transferred, with an empty
                // PageAddress.
                Assert.Equal(("NEW", false, ""), (kontrolle.Status, kontrolle.Uebertragen, kontrolle.PageAddress));
                Assert.Contains("[Offen]", screen);
                Assert.DoesNotContain("🔄", screen);
            }
        }

        [Fact]
        public void FotoFehltBeimHochladen_DieUebertragungLaesstSichAbbrechen()
        {
            using (var netz = new Funkloch(server.Url))
            using (var telefon = ZusammenfassungEinerBewertetenKontrolle())
            {
                DependencyService.Get<ICredentialsService>().URL = netz.Url;
                Unterschreiben(telefon, "Qualitätssicherung");
                telefon.Do("tap Übertragen", "tap okButton");
                MainLoop.RunUntil(() => !string.IsNullOrEmpty(Gespeichert().PageAddress), TimeSpan.FromSeconds(20));
                File.Delete(new Datenbank<KontrolleKriteriumNoteFileModel>().Laden(false).Single().File);
                netz.Offen.Set();
                // Gives the released upload 3 seconds to reach the missing photo before the
                // cancel.
                MainLoop.Pump(TimeSpan.FromSeconds(3));

                telefon.Do("tap Rohrleitungsbau");
                telefon.WarteAuf("(BaustellenDetailsView)");
                telefon.Do("tap zusammenfassungToolbarItem", "tap \"Übertragung abbrechen\"");
                Assert.True(MainLoop.RunUntil(() => Gespeichert().Status == "NEW", TimeSpan.FromSeconds(20)));
            }
        }

        [Fact]
        public void EntzogenerAuftraggeber_UebertragungScheitertMitDerMeldungUndDieKontrolleBleibtOffen()
        {
            using (var telefon = ZusammenfassungEinerBewertetenKontrolle())
            {
                Unterschreiben(telefon, "Qualitätssicherung");
                // The user loses Auftraggeber 1 on the service side only while the transfer runs;
                // finally puts it back at the front of the list even if the wait fails.
                benutzer.AuftraggeberIDs.Remove(1);
                string screen;
                try
                {
                    telefon.Do("tap Übertragen", "tap okButton");
                    screen = telefon.WarteAuf("--- Alert");
                }
                finally
                {
                    benutzer.AuftraggeberIDs.Insert(0, 1);
                }
                Assert.Contains("--- Alert: Warnung: Sie sind für diesen Auftraggeber nicht mehr autorisiert.", screen);
                Assert.DoesNotContain("erfolgreich", screen);

                screen = telefon.Do("answer OK");
                Assert.Contains("[Offen]", screen);
                // The failed transfer leaves the row open with a warning marker at 0 %, and the
                // status is TRANSFER_FAILED, not transferred.
                Assert.Contains("| ⚠️ 0 %", screen);
                Assert.Equal(("TRANSFER_FAILED", false), (Gespeichert().Status, Gespeichert().Uebertragen));
            }
        }
    }
}
