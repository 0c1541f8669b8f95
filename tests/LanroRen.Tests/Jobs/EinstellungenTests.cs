/*
 * Tests the settings page: server backup and restore, local backups sent to the e-mail app, the
 * unlocking of developer settings, password changes, language, stored settings, re-initialisation
 * and the version line. AngemeldetesTelefon logs in once, drops the token and reuses that folder
 * for later phones. Kontrolle writes a full Kontrolle with a photo and signature file straight
 * into the database. Angezeigt collects what Instrumentation.Shown reports while commands run.
 * Tests that change the server password reset it in finally, because every test of the shared
 * fixture logs in with QSServiceFixture.Password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.PasswordManager;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace LanroRen.Tests.Jobs
{
    [Collection("QSService")]
    public class EinstellungenTests
    {
        /// <summary>
        /// The settings open by tapping the logged-in user's display name.
        /// </summary>
        private const string Einstellungen = "tap \"Paul Prüfer\"";

        /// <summary>
        /// Fixed bytes used as the content of photo and signature files; the tests only check that
        /// these files exist.
        /// </summary>
        private static readonly byte[] Bild = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 };

        /// <summary>
        /// Same idea as in Baustelle, but kept separate for this class because the token is cleared
        /// here.
        /// </summary>
        private static string angemeldetesGeraet;

        private readonly QSServiceFixture server;

        private readonly QSService.Benutzer benutzer;

        public EinstellungenTests(QSServiceFixture server)
        {
            this.server = server;
            // The server-side user behind the fixture's user name. It is used to read backups and
            // to check or reset the password.
            benutzer = server.Server.Store.FindeBenutzer(QSServiceFixture.Username);
        }

        /// <summary>A phone that logged in and downloaded the master data earlier; its session has ended since, so it logs in again when it needs the server.</summary>
        private Telefon AngemeldetesTelefon()
        {
            if (angemeldetesGeraet == null)
            {
                using (var telefon = new Telefon())
                {
                    telefon.AnmeldenUndLaden(server);
                    // The credentials stay and only the token goes, so the next server call must
                    // log in again with the stored name and password.
                    DependencyService.Get<ICredentialsService>().Token = null;
                    angemeldetesGeraet = telefon.Ordner;
                }
            }
            return new Telefon(angemeldetesGeraet);
        }

        /// <summary>A Kontrolle as the phone keeps it: a Mangel with a note and a photo, and the QS signature, both as files.</summary>
        private static KontrolleModel Kontrolle(Telefon telefon, bool uebertragen, int tageAlt = 0)
        {
            // tageAlt moves the date back by whole days. Only transferred Kontrollen get a
            // PageAddress.
            var kontrolle = new KontrolleModel { AuftraggeberID = 1, BaustellenArtID = 1, FirmaID = 1, MitarbeiterID = 7, KontrolleDatum = DateTime.Now.AddDays(-tageAlt), Uebertragen = uebertragen, PageAddress = uebertragen ? "2026-04711" : null, UnterschriftQSFlag = -1 };
            new Datenbank<KontrolleModel>().Hinzufuegen(kontrolle);
            // The signature file name needs the ID, which exists only after Hinzufuegen, hence the
            // second Update. For example, ID 1 gives "1_QS", which J15 expects on the new phone.
            kontrolle.UnterschriftQSBild = kontrolle.ID + "_QS";
            new Datenbank<KontrolleModel>().Update(kontrolle);
            var rubrik = new KontrolleRubrikModel { KontrolleID = kontrolle.ID, BewertungsRubrikID = 1, PruefFlag = 1 };
            new Datenbank<KontrolleRubrikModel>().Hinzufuegen(rubrik);
            var kriterium = new KontrolleKriteriumModel { KontrolleRubrikID = rubrik.ID, BewertungsKriteriumID = 1, PruefFlag = 1, MaengelFlag = 1, Note = "Schranke fehlt" };
            new Datenbank<KontrolleKriteriumModel>().Hinzufuegen(kriterium);
            // The photo file is named "<criterion ID>_foto.jpg" inside Dokumente.
            var foto = new KontrolleKriteriumNoteFileModel { KontrolleKriteriumID = kriterium.ID, File = Path.Combine(telefon.Dokumente, kriterium.ID + "_foto.jpg") };
            new Datenbank<KontrolleKriteriumNoteFileModel>().Hinzufuegen(foto);
            File.WriteAllBytes(foto.File, Bild);
            File.WriteAllBytes(Path.Combine(telefon.Dokumente, kontrolle.UnterschriftQSBild), Bild);
            return kontrolle;
        }

        /// <summary>What the phone shows outside the app (toasts, the e-mail app, the camera) while the commands run.</summary>
        private static string Angezeigt(Telefon telefon, params string[] befehle)
        {
            var text = new StringBuilder();
            // Every text shown outside the app is appended as its own line.
            Action<string> zeigen = t => text.AppendLine(t);
            Instrumentation.Shown += zeigen;
            try
            {
                telefon.Do(befehle);
                // Waits up to 10 s for the first text; the result is ignored, so an empty string
                // comes back if nothing appears, and the caller's assertion then fails.
                MainLoop.RunUntil(() => text.Length > 0, TimeSpan.FromSeconds(10));
            }
            finally
            {
                // Unsubscribing in finally keeps the handler from appending to this builder during
                // later calls.
                Instrumentation.Shown -= zeigen;
            }
            return text.ToString();
        }

        private static string EntwicklerEinstellungen(Telefon telefon)
        {
            // Opens the settings and taps the version eight times, which unlocks the developer
            // settings; J17 shows that seven taps are not enough.
            return telefon.Do(new[] { Einstellungen }.Concat(Enumerable.Repeat("tap versionViewCell", 8)).ToArray());
        }

        private static string LetzteAktualisierung()
        {
            // Value of the single LastUpdate AppInfo row. Tests compare it before and after an
            // update to see that the update finished.
            return new Datenbank<AppInfoModel>().Laden(a => a.AppInfoKey == AppInfoModel.AppInfoKeys.LastUpdate, false).Single().AppInfoValue;
        }

        [Fact]
        public void J15_SicherungAufDemServerKommtAufEinemNeuenTelefonMitFotoUndUnterschriftZurueck()
        {
            string altesGeraet;
            using (var alt = AngemeldetesTelefon())
            {
                // One open and one transferred Kontrolle. The alert's count of 1 shows that only
                // the open one is backed up.
                var offen = Kontrolle(alt, false);
                Kontrolle(alt, true);
                alt.Do(Einstellungen, "tap backup_button");
                Assert.Contains("--- Alert: Sicherung: Sicherung von 1 Kontrollen erfolgreich abgeschlossen", alt.WarteAuf("--- Alert"));
                // After the backup, the open Kontrolle carries the KontrolleSicherungID, which is
                // used to find the server's copy.
                var sicherungID = new Datenbank<KontrolleModel>().Laden(offen.ID).KontrolleSicherungID;
                var sicherung = server.Server.Store.Sicherungen(benutzer).Single(s => (string)s["KontrolleSicherungID"] == sicherungID);
                // The server keeps the backup as Base64 of UTF-8 text, and the note text must be
                // inside it.
                var inhalt = Encoding.UTF8.GetString(Convert.FromBase64String((string)sicherung["Content"]));
                Assert.Contains("Schranke fehlt", inhalt);

                var neuer = new Datenbank<KontrolleModel>().Laden(offen.ID);
                // Moving the local timestamp one minute later makes the local copy newer than the
                // backup. The restore on the same phone must then leave two Kontrollen and add no
                // duplicate.
                neuer.SicherungZeitstempel = neuer.SicherungZeitstempel.Value.AddMinutes(1);
                new Datenbank<KontrolleModel>().Update(neuer);
                alt.Do("answer OK", "tap restore_button");
                alt.WarteAuf("--- Alert");
                alt.Do("answer OK");
                Assert.Equal(2, new Datenbank<KontrolleModel>().Laden(false).Count());
                altesGeraet = alt.Ordner;
            }
            // The old folder is removed, so nothing the new phone shows can come from its database
            // or files.
            Directory.Delete(altesGeraet, true);

            using (var neu = AngemeldetesTelefon())
            {
                neu.Do(Einstellungen, "tap restore_button");
                // The expected count is every backup the server holds for this user, so backups
                // made by other tests count too.
                Assert.Contains($"Wiederherstellen von {server.Server.Store.Sicherungen(benutzer).Count} Kontrollen erfolgreich abgeschlossen", neu.WarteAuf("--- Alert"));
                Assert.Contains("kontrolle_yellow.png | Bauunternehmen Schmitt GmbH | Stadtwerke Kassel-Nord, Tiefbau", neu.Do("answer OK", "back"));
                // On the empty phone, the restored Kontrolle and criterion get ID 1 again, so the
                // photo and signature files are rebuilt under those names.
                Assert.True(File.Exists(Path.Combine(neu.Dokumente, "1_foto.jpg")));
                Assert.True(File.Exists(Path.Combine(neu.Dokumente, "1_QS")));
            }
        }

        [Fact]
        public void J16_LokaleSicherungenGehenAlleOderAusgewaehltAnDieEMailApp()
        {
            using (var telefon = AngemeldetesTelefon())
            {
                var sicherungen = new Datenbank<LocalBackupModel>();
                // Local backups are written directly; the Bezeichnung becomes the attachment's
                // file name.
                sicherungen.Hinzufuegen(new LocalBackupModel { Bezeichnung = "Backup_01-Dezember-2026 9:00:00_Stadtwerke Kassel-Nord.json", Json = "{\"ID\":1}", SpeicherDatum = DateTime.Now });
                sicherungen.Hinzufuegen(new LocalBackupModel { Bezeichnung = "Backup_02-Dezember-2026 9:00:00_Stadtwerke Kassel-Nord.json", Json = "{\"ID\":2}", SpeicherDatum = DateTime.Now });
                EntwicklerEinstellungen(telefon);
                // With nothing selected, the toolbar offers to send all backups.
                var screen = telefon.Do("tap email2");
                Assert.Contains("Toolbar: [Alle senden #backupAuswahlSendenToolbarItem]", screen);
                Assert.Contains("2. Backup_02-Dezember-2026 9:00:00_Stadtwerke Kassel-Nord.json", screen);

                var mail = Angezeigt(telefon, "tap backupAuswahlSendenToolbarItem");
                Assert.Contains("To: support1@backup.example, support2@backup.example, support3@backup.example", mail);
                Assert.Contains("Backup_01-", mail);
                Assert.Contains("Backup_02-", mail);

                // Waits up to 10 s until no control shows as disabled before selecting an entry.
                MainLoop.RunUntil(() => !telefon.Phone.Screen().Contains("(disabled)"), TimeSpan.FromSeconds(10));
                // Selecting entry 2 switches the toolbar to sending only the selection.
                Assert.Contains("Toolbar: [Auswahl senden", telefon.Do("tap 2"));
                mail = Angezeigt(telefon, "tap backupAuswahlSendenToolbarItem");
                Assert.DoesNotContain("Backup_01-", mail);
                Assert.Contains("Backup_02-", mail);
                // The attachment is written to the phone's sdcard folder under its Bezeichnung,
                // with the stored Json as its content.
                Assert.Equal("{\"ID\":2}", File.ReadAllText(Path.Combine(telefon.Ordner, "sdcard", "Backup_02-Dezember-2026 9:00:00_Stadtwerke Kassel-Nord.json")));
            }
        }

        [Fact]
        public void J17_AchtTippsAufDieVersionSchaltenDieEntwicklerEMailMitDenKontrollenFrei()
        {
            using (var telefon = AngemeldetesTelefon())
            {
                var kontrolle = Kontrolle(telefon, false);
                // After seven taps, the developer entry email1 is still missing.
                var screen = telefon.Do(new[] { Einstellungen }.Concat(Enumerable.Repeat("tap versionViewCell", 7)).ToArray());
                Assert.DoesNotContain("#email1", screen);

                Assert.Contains("Toast: Entwickler-Einstellungen freigeschaltet.", Angezeigt(telefon, "tap versionViewCell"));
                Assert.Contains("[Entwickler-Einstellungen]", telefon.Phone.Screen());

                var mail = Angezeigt(telefon, "tap email1");
                Assert.Contains("To: developer1@devteam.example, developer2@devteam.example, developer3@devteam.example", mail);
                // json.json holds the Kontrollen as a list of KontrolleModel, here just the one
                // created. jsonExtended.json also carries the note text.
                Assert.Contains("json.json", mail);
                var sdcard = Path.Combine(telefon.Ordner, "sdcard");
                Assert.Equal(kontrolle.ID, JsonConvert.DeserializeObject<List<KontrolleModel>>(File.ReadAllText(Path.Combine(sdcard, "json.json"))).Single().ID);
                Assert.Contains("Schranke fehlt", File.ReadAllText(Path.Combine(sdcard, "jsonExtended.json")));
            }
        }

        [Fact]
        public void J18_PasswortAendern_DerServerNimmtNurNochDasNeue()
        {
            try
            {
                using (var telefon = AngemeldetesTelefon())
                {
                    // Old password, then the new one twice, then save.
                    telefon.Do(Einstellungen, "tap editPassword_button", "type pwOldEntry " + QSServiceFixture.Password, "type pwNew1Entry Neues-Pw2", "type pwNew2Entry Neues-Pw2", "tap saveButton");
                    Assert.Contains("--- Alert: : Ihr Passwort wurde erfolgreich geändert.", telefon.WarteAuf("--- Alert"));
                    Assert.Contains("(Settingspage)", telefon.Do("answer OK"));

                    var anmeldung = DependencyService.Get<ICredentialsService>();
                    Assert.Equal("Neues-Pw2", anmeldung.Password);
                    Assert.True(server.Server.Store.PasswortPruefen(benutzer, "Neues-Pw2"));
                    Assert.False(server.Server.Store.PasswortPruefen(benutzer, QSServiceFixture.Password));
                    // The phone holds a token the server knows, so it logged in again with the new
                    // password.
                    Assert.NotNull(server.Server.Store.FindeToken(anmeldung.Token.TokenId.ToString()));
                }
            }
            finally
            {
                server.Server.Store.PasswortSetzen(benutzer, QSServiceFixture.Password);
            }
        }

        [Fact]
        public void PasswortAendern_UngleicheWiederholungSperrtSpeichern_FalschesAltesPasswortAendertNichts()
        {
            using (var telefon = AngemeldetesTelefon())
            {
                // If the repeat differs from the new password, Speichern stays disabled.
                var screen = telefon.Do(Einstellungen, "tap editPassword_button", "type pwOldEntry falsch", "type pwNew1Entry Neues-Pw2", "type pwNew2Entry Neues-Pw3");
                Assert.Contains("Button#saveButton: [Speichern] (disabled)", screen);

                // Now the repeat matches but the old password is wrong, so the server refuses.
                // Neither the stored password nor the server's may change.
                telefon.Do("type pwNew2Entry Neues-Pw2", "tap saveButton");
                Assert.Contains("--- Alert: Fehler: Ihr Passwort konnte nicht geändert werden.", telefon.WarteAuf("--- Alert"));
                Assert.Equal(QSServiceFixture.Password, DependencyService.Get<ICredentialsService>().Password);
                Assert.True(server.Server.Store.PasswortPruefen(benutzer, QSServiceFixture.Password));
            }
        }

        [Fact]
        public void J19_ImPortalGeaendertesPasswort_DieAktualisierungFragtDanachUndLaedtMitDemNeuen()
        {
            try
            {
                using (var telefon = new Telefon())
                {
                    telefon.AnmeldenUndLaden(server);
                    var vorher = LetzteAktualisierung();
                    // The password changes on the server only; the phone still holds the old one.
                    server.Server.Store.PasswortSetzen(benutzer, "Portal-Pw3");

                    telefon.Do("tap init_button");
                    // The update's login fails, so the phone asks for the new password.
                    Assert.Contains("Label: Ihr Passwort wurde im Portal geändert. Bitte geben Sie das neue Passwort ein.", telefon.WarteAuf("(UpdatePasswordPage)"));
                    telefon.Do("type passwordEntry Portal-Pw3", "tap saveButton");
                    // Waits up to 30 s for LastUpdate to change, which shows the download ran with
                    // the new password.
                    Assert.True(MainLoop.RunUntil(() => LetzteAktualisierung() != vorher, TimeSpan.FromSeconds(30)));

                    Assert.Contains("(BaustellenkontrolleView)", telefon.Phone.Screen());
                    var anmeldung = DependencyService.Get<ICredentialsService>();
                    Assert.Equal("Portal-Pw3", anmeldung.Password);
                    Assert.NotNull(server.Server.Store.FindeToken(anmeldung.Token.TokenId.ToString()));
                }
            }
            finally
            {
                server.Server.Store.PasswortSetzen(benutzer, QSServiceFixture.Password);
            }
        }

        [Fact]
        public void J20_SpracheWechseln_NachDerAktualisierungIstDieAppEnglisch()
        {
            using (var telefon = new Telefon())
            {
                telefon.AnmeldenUndLaden(server);
                var vorher = LetzteAktualisierung();
                Assert.Contains("Picker [Sprache]: Deutsch  (choices: 1:Deutsch | 2:English)", telefon.Do(Einstellungen));

                telefon.Do("pick Sprache English", "tap Speichern");
                Assert.Contains("--- Alert: Info: Please update the app to complete the change of language.", telefon.WarteAuf("--- Alert"));
                // Saving the language drops the token, so the next update logs in again.
                Assert.Null(DependencyService.Get<ICredentialsService>().Token);

                telefon.Do("answer OK", "tap init_button");
                Assert.True(MainLoop.RunUntil(() => LetzteAktualisierung() != vorher, TimeSpan.FromSeconds(30)));
                // After the update, the settings page and its buttons appear in English.
                var screen = telefon.Do(Einstellungen);
                Assert.Contains("=== Page: Settings (Settingspage) ===", screen);
                Assert.Contains("Button#editPassword_button: [Change password]", screen);
            }
        }

        [Fact]
        public void J21_UrlFotoeinstellungenUndLoeschintervallBleibenGespeichertUndWerdenBenutzt()
        {
            using (var telefon = AngemeldetesTelefon())
            {
                // Delete interval of 7 days for transferred Kontrollen, an unreachable server URL,
                // another user name, and photo quality and size sliders at 40 and 50.
                telefon.Do(Einstellungen, "type \"Übertragene Kontrollen\" 7", "type Server-URL http://127.0.0.1:9/", "type Benutzername zweiter@lanroren.example", "slide 7.1 40", "slide 9.1 50", "tap Speichern");
                // Transferred and 8 days old, so older than the 7-day interval. After Neustart
                // only the open Kontrolle may remain.
                Kontrolle(telefon, true, 8);
                Kontrolle(telefon, false);
                telefon.Neustart();

                Assert.Single(new Datenbank<KontrolleModel>().Laden(false));
                // The settings now open under the new user name.
                var screen = telefon.Do("tap zweiter@lanroren.example");
                Assert.Contains("2.1 Entry []: \"7\"", screen);
                Assert.Contains("4.1 Entry []: \"http://127.0.0.1:9/\"", screen);
                Assert.Contains("5.1 Entry []: \"zweiter@lanroren.example\"", screen);
                Assert.Contains("7.1 Slider: 40", screen);
                Assert.Contains("9.1 Slider: 50", screen);

                telefon.Do("tap backup_button");
                // The backup fails against the configured URL, and the alert names its host and
                // port.
                Assert.Contains("127.0.0.1:9", telefon.WarteAuf("--- Alert"));

                telefon.Do("answer OK", "back", "tap 1", "tap kontrolleButton", "tap 1");
                // The camera gets the quality and size from the sliders.
                Assert.Contains("quality 40 %, size 50 %", Angezeigt(telefon, "tap 1.3", "tap fotoToolbarItem"));
            }
        }

        [Fact]
        public void J22_NeuInitialisieren_ErstOhneOffeneKontrollen_DannIstAllesGeloeschtUndDieAnmeldungDa()
        {
            using (var telefon = AngemeldetesTelefon())
            {
                Kontrolle(telefon, false);
                Kontrolle(telefon, true);
                // While an open Kontrolle exists, re-initialisation is refused.
                telefon.Do("refresh", Einstellungen, "tap reinitialize_button");
                Assert.Contains("Es sind noch nicht übertragene Kontrollen vorhanden.", telefon.WarteAuf("--- Alert"));

                // The deleted list entry must be the open Kontrolle, because the next attempt asks
                // for confirmation instead of warning.
                telefon.Do("answer OK", "back", "menu 1 Löschen", "answer Ja", Einstellungen, "tap reinitialize_button");
                Assert.Contains("Möchten Sie wirklich alle Daten löschen?", telefon.WarteAuf("--- Alert"));
                telefon.Do("answer Ja");

                // Afterwards the login page is empty, Kontrollen and master data are gone, no
                // credentials remain and the files of the Kontrolle with ID 2 are deleted.
                Assert.Contains("Entry#entryUser [Benutzername]: \"\"", telefon.WarteAuf("(LoginView)"));
                Assert.Empty(new Datenbank<KontrolleModel>().Laden(false));
                Assert.Empty(new Datenbank<MitarbeiterModel>().Laden(false));
                Assert.False(DependencyService.Get<ICredentialsService>().HasCredentials());
                Assert.Empty(Directory.GetFiles(telefon.Dokumente, "2_*"));
            }
        }

        [Fact]
        public void J24_DieEinstellungenZeigenDieVersionDerApp()
        {
            using (var telefon = AngemeldetesTelefon())
            {
                // The version comes from the app's assembly; only Major.Minor.Build is shown.
                var version = typeof(LanroRen.Helpers.Compatibility).Assembly.GetName().Version;
                Assert.Contains($"Version | {version.Major}.{version.Minor}.{version.Build}  #versionViewCell", telefon.Do(Einstellungen));
            }
        }
    }
}
