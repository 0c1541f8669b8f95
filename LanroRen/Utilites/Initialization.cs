/*
 * Keeps the local database in step with the web service. Initialize logs in again and downloads
 * the employee record and every master-data list. Only after all downloads succeed does it replace
 * each table and record the update time and app version. Progress is published through
 * MessagingCenter: ProcessingChange true and false around each run, followed by
 * AktualisierungsDatumChange and Reload on success. ClearUserData and DeleteInspectionsByInterval
 * remove data, using KontrolleLoeschen to delete each control together with its rubrics, criteria,
 * note files, contacts and image files.
 */
using LanroRen.Data;
using LanroRen.Data.Interfaces;
using LanroRen.Helpers;
using LanroRen.Helpers.Providers;
using LanroRen.Models;
using LanroRen.PasswordManager;
using LanroRen.RestServiceConsumer;
using LanroRen.Utilites.Extensions;
using LanroRen.Utilites.Translation;
using LanroRen.Views.Settings;
using QSShared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanroRen.Utilites
{
    /// <summary>
    /// Lädt die Stammdaten vom Webservice in die lokale Datenbank und räumt alte Daten auf.
    /// </summary>
    public class Initialization
    {
        /// <summary>
        /// Created on the first access to Instance and kept for the life of the process; the
        /// private constructor prevents any other instance.
        /// </summary>
        private static Initialization instance;

        /// <summary>
        /// Guards against overlapping runs. It is set before the first await and reset in finally.
        /// </summary>
        private bool laeuft;

        public static Initialization Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Initialization();
                }
                return instance;
            }
        }

        private Initialization() { }

        /// <summary>
        /// Meldet sich neu am Webservice an und lädt alle Stammdaten herunter.
        /// </summary>
        /// <param name="firstTime">true beim ersten Start nach der Anmeldung: die Sprache des Mitarbeiters wird übernommen.</param>
        public async void Initialize(bool firstTime)
        {
            // A call made while a run is active returns at once without sending any message.
            // Because the method is async void it cannot be awaited, so every error has to be
            // caught inside it.
            if (laeuft)
            {
                return;
            }
            laeuft = true;
            // Subscribers show a busy state until the matching false message is sent in finally.
            MessagingCenter.Send(this, "ProcessingChange", true);

            try
            {
                var service = DependencyService.Get<ICredentialsService>();
                // Assumes a credentials service is registered; if it is null, the run ends in the
                // catch as a failed load.
                var ipsc = new InfoPortalServiceConsumer(service.Username, service.URL);

                // Logging in again yields a fresh token before any authenticated list request is
                // made.
                var anmeldung = await ipsc.PostUserLogin(new ValidateUserModel() { Username = service.Username, Password = service.Password, ClientId = 14 });
                if (anmeldung.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Das Passwort wurde im Portal geändert: neues Passwort abfragen, danach wird erneut aktualisiert.
                    await Application.Current.MainPage.Navigation.PushAsync(new UpdatePasswordPage(true));
                    // Returning here still runs finally, which clears the guard; no table is
                    // touched.
                    return;
                }
                // The login response already received is wrapped so that Lesen applies the same
                // success and empty-body checks to it.
                var token = await Lesen<UserTokenModel>(Task.FromResult(anmeldung));
                // Stored on the credentials service, where Senden reads it for all the following
                // requests.
                service.Token = token;

                // Requests run one after another. Any failure throws from Lesen before the
                // database is written, so the old master data stays intact.
                var mitarbeiter = await Lesen<MitarbeiterModel>(ipsc.GetMitarbeiter(token.UserID));
                var auftraggeber = await Liste<AuftraggeberModel>(ipsc, "Auftraggeber");
                var baustellenArten = await Liste<BaustellenArtModel>(ipsc, "BaustellenArt");
                var firmen = await Liste<FirmaModel>(ipsc, "Firma");
                var firmaBaustellenArten = await Liste<FirmaBaustellenArtModel>(ipsc, "FirmaBaustellenArt");
                var ansprechpartner = await Liste<AnsprechpartnerModel>(ipsc, "Ansprechpartner");
                var kontrollArten = await Liste<KontrollArtModel>(ipsc, "KontrollArt");
                var verrechnungsPositionen = await Liste<VerrechnungsPositionModel>(ipsc, "VerrechnungsPosition");
                var gruppen = await Liste<BewertungsGruppeModel>(ipsc, "BewertungsGruppe");
                var rubriken = await Liste<BewertungsRubrikModel>(ipsc, "BewertungsRubrik");
                var kriterien = await Liste<BewertungsKriteriumModel>(ipsc, "BewertungsKriterium");
                var katalog = await Liste<KriterienKatalogModel>(ipsc, "KriterienKatalog");
                var eskalationsStufen = await Liste<EskalationsStufeModel>(ipsc, "EskalationsStufe");
                var fieldLabels = await Liste<FieldLabelModel>(ipsc, "FieldLabel");
                var clientFieldLabels = await Liste<ClientFieldLabelModel>(ipsc, "ClientFieldLabel");
                var module = await Liste<ModulesModel>(ipsc, "Modules");
                var auftraggeberModule = await Liste<AuftraggeberModulesModel>(ipsc, "AuftraggeberModules");
                var sprachen = await Liste<LanguageModel>(ipsc, "Language");
                var labels = await Liste<LabelModel>(ipsc, "Label");
                var uebersetzungen = await Liste<LabelUebersetzungModel>(ipsc, "LabelUebersetzung");
                var locations = await Liste<Location>(ipsc, "Location");

                Datenbank<AppInfoModel>.Transaction(() =>
                {
                    // Each list replaces its table's entire content, so an empty list leaves that
                    // table empty. The employee record is wrapped in a one-element list to use the
                    // same path.
                    Ersetzen(new List<MitarbeiterModel>() { mitarbeiter });
                    Ersetzen(auftraggeber);
                    Ersetzen(baustellenArten);
                    Ersetzen(firmen);
                    Ersetzen(firmaBaustellenArten);
                    Ersetzen(ansprechpartner);
                    Ersetzen(kontrollArten);
                    Ersetzen(verrechnungsPositionen);
                    Ersetzen(gruppen);
                    Ersetzen(rubriken);
                    Ersetzen(kriterien);
                    Ersetzen(katalog);
                    Ersetzen(eskalationsStufen);
                    Ersetzen(fieldLabels);
                    Ersetzen(clientFieldLabels);
                    Ersetzen(module);
                    Ersetzen(auftraggeberModule);
                    Ersetzen(sprachen);
                    Ersetzen(labels);
                    Ersetzen(uebersetzungen);
                    Ersetzen(locations);
                    // Stored as UTC in the ISO 8601 round-trip format.
                    AppInfoSchreiben(AppInfoModel.AppInfoKeys.LastUpdate, DateTime.UtcNow.ToString("o"));
                    AppInfoSchreiben(AppInfoModel.AppInfoKeys.AppVersion, Compatibility.version);
                });

                // The employee's language becomes the default only on the first run after login,
                // and only if that language is in the downloaded list. A LanguageID of 0 or less
                // is ignored.
                if (firstTime && mitarbeiter.LanguageID > 0 && sprachen.Any(s => s.ID == mitarbeiter.LanguageID))
                {
                    Settings.DefaultLanguageID = mitarbeiter.LanguageID;
                }
                // Reset after the label and language tables, and possibly the default language,
                // have changed.
                TranslationModule.ResetTranslationModule();

                MessagingCenter.Send(this, "AktualisierungsDatumChange", KontrolleTransferHelper.GetLastUpdateDateInfoString());
                MessagingCenter.Send(this, "Reload");
            }
            catch (Exception ex)
            {
                // Every failure is wrapped and shown to the user, including a missing URL or a
                // rejected list request. A failure during the downloads leaves the database as it
                // was.
                ExceptionHelper.DisplayErrorMessage(new ServerCommunicationException("Fehler beim Laden der Stammdaten", ex));
            }
            finally
            {
                // This also runs after the early return for a changed password.
                laeuft = false;
                MessagingCenter.Send(this, "ProcessingChange", false);
            }
        }

        /// <summary>
        /// A non-success status and a null body both throw, with the request URI, status code,
        /// reason phrase and response text in the message.
        /// </summary>
        private static async Task<T> Lesen<T>(Task<HttpResponseMessage> anfrage) where T : class
        {
            var antwort = await anfrage;
            T inhalt = antwort.IsSuccessStatusCode ? await antwort.Content.ReadAsAsync<T>() : null;
            if (inhalt == null)
            {
                throw new HttpRequestException($"{antwort.RequestMessage?.RequestUri}: {(int)antwort.StatusCode} {antwort.ReasonPhrase} {await antwort.Content.ReadAsStringAsync()}");
            }
            return inhalt;
        }

        private static Task<List<T>> Liste<T>(InfoPortalServiceConsumer ipsc, string tabelle) where T : class
        {
            // Requests the GetList action of the named controller; for example, Firma requests
            // api/Firma/GetList.
            return Lesen<List<T>>(ipsc.GetList(tabelle));
        }

        private static void Ersetzen<T>(List<T> neu) where T : class, IModel, new()
        {
            // The table is cleared before inserting, so rows that no longer exist on the server
            // also disappear locally.
            var db = new Datenbank<T>();
            db.AlleLoeschen();
            db.HinzufügenOderErsetzen(neu);
        }

        private static void AppInfoSchreiben(string schluessel, string wert)
        {
            var db = new Datenbank<AppInfoModel>();
            // Updates every row with this key, or inserts one when none exists, so repeated runs
            // do not add duplicates.
            var vorhanden = db.Laden(a => a.AppInfoKey == schluessel, false).ToList();
            if (vorhanden.Count == 0)
            {
                db.Hinzufuegen(new AppInfoModel(schluessel, wert));
                return;
            }
            foreach (var eintrag in vorhanden)
            {
                eintrag.AppInfoValue = wert;
                db.Update(eintrag);
            }
        }

        /// <summary>
        /// Löscht Benutzerdaten. all=false vor einer Aktualisierung (die Stammdaten bleiben bis zum erfolgreichen Download erhalten),
        /// all=true beim Neu-Initialisieren: alle Tabellen, Bilder, Unterschriften und die Anmeldedaten.
        /// </summary>
        public void ClearUserData(bool all)
        {
            // Translation state is reset in both modes; with all=false nothing else is deleted.
            TranslationModule.ResetTranslationModule();
            if (!all)
            {
                return;
            }

            // Controls are deleted one by one first, so their dependent rows and image files are
            // removed with them.
            foreach (var kontrolle in new Datenbank<KontrolleModel>().Laden(false).ToList())
            {
                KontrolleLoeschen(kontrolle);
            }
            // The master-data tables, local backups and AppInfo rows are then cleared in a single
            // Transaction call.
            Datenbank<AppInfoModel>.Transaction(() =>
            {
                new Datenbank<MitarbeiterModel>().AlleLoeschen();
                new Datenbank<AuftraggeberModel>().AlleLoeschen();
                new Datenbank<BaustellenArtModel>().AlleLoeschen();
                new Datenbank<FirmaModel>().AlleLoeschen();
                new Datenbank<FirmaBaustellenArtModel>().AlleLoeschen();
                new Datenbank<AnsprechpartnerModel>().AlleLoeschen();
                new Datenbank<KontrollArtModel>().AlleLoeschen();
                new Datenbank<VerrechnungsPositionModel>().AlleLoeschen();
                new Datenbank<BewertungsGruppeModel>().AlleLoeschen();
                new Datenbank<BewertungsRubrikModel>().AlleLoeschen();
                new Datenbank<BewertungsKriteriumModel>().AlleLoeschen();
                new Datenbank<KriterienKatalogModel>().AlleLoeschen();
                new Datenbank<EskalationsStufeModel>().AlleLoeschen();
                new Datenbank<FieldLabelModel>().AlleLoeschen();
                new Datenbank<ClientFieldLabelModel>().AlleLoeschen();
                new Datenbank<ModulesModel>().AlleLoeschen();
                new Datenbank<AuftraggeberModulesModel>().AlleLoeschen();
                new Datenbank<Location>().AlleLoeschen();
                new Datenbank<LocalBackupModel>().AlleLoeschen();
                new Datenbank<AppInfoModel>().AlleLoeschen();
            });
            // Credentials are removed last, so the next start shows the login page; a missing
            // credentials service is skipped.
            DependencyService.Get<ICredentialsService>()?.DeleteCredentials();
        }

        /// <summary>
        /// Löscht übertragene Kontrollen, deren Kontrolldatum älter als intervalDays Tage ist (0 = nie löschen).
        /// </summary>
        public void DeleteInspectionsByInterval(uint intervalDays, Action<bool> deletedAny)
        {
            var geloescht = false;
            try
            {
                // A value of 0 disables deletion. Example: 30 sets the cutoff to the current local
                // time minus 30 days, and only transferred controls dated earlier are removed.
                if (intervalDays > 0)
                {
                    var grenze = DateTime.Now.AddDays(-intervalDays);
                    foreach (var kontrolle in new Datenbank<KontrolleModel>().Laden(k => k.Uebertragen && k.KontrolleDatum < grenze, false).ToList())
                    {
                        KontrolleLoeschen(kontrolle);
                        geloescht = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // An error stops the loop. Controls deleted before it stay deleted, and geloescht
                // still reports them.
                ExceptionHelper.DisplayErrorMessage(ex);
            }
            // The callback runs in every case, including after an error, and may be null.
            deletedAny?.Invoke(geloescht);
        }

        /// <summary>
        /// Deletes bottom-up: note files with their images, then criteria, rubrics and contact
        /// links, then both signature images, and finally the control row itself.
        /// </summary>
        private static void KontrolleLoeschen(KontrolleModel kontrolle)
        {
            // Without a file helper the rows are still deleted, but the image files stay on disk.
            var dateiHelfer = DependencyService.Get<IDateiHelfer>();
            var dbRubrik = new Datenbank<KontrolleRubrikModel>();
            var dbKriterium = new Datenbank<KontrolleKriteriumModel>();
            var dbNoteFile = new Datenbank<KontrolleKriteriumNoteFileModel>();
            var dbAnsprechpartner = new Datenbank<KontrolleAnsprechpartnerModel>();

            foreach (var rubrik in dbRubrik.Laden(r => r.KontrolleID == kontrolle.ID, false).ToList())
            {
                foreach (var kriterium in dbKriterium.Laden(k => k.KontrolleRubrikID == rubrik.ID, false).ToList())
                {
                    foreach (var datei in dbNoteFile.Laden(f => f.KontrolleKriteriumID == kriterium.ID, false).ToList())
                    {
                        if (!string.IsNullOrEmpty(datei.File))
                        {
                            // When the file is not at its recorded location, the stored path is
                            // mapped to the personal folder.
                            dateiHelfer?.DateiLoeschen(datei.File.ToCorrectFilePathPicture());
                        }
                        dbNoteFile.Loeschen(datei.ID);
                    }
                    dbKriterium.Loeschen(kriterium.ID);
                }
                dbRubrik.Loeschen(rubrik.ID);
            }
            foreach (var ansprechpartner in dbAnsprechpartner.Laden(a => a.KontrolleID == kontrolle.ID, false).ToList())
            {
                dbAnsprechpartner.Loeschen(ansprechpartner.ID);
            }
            // Empty signature paths are skipped; a non-empty path is mapped the same way as
            // picture paths before deletion.
            if (!string.IsNullOrEmpty(kontrolle.UnterschriftQSBild))
            {
                dateiHelfer?.DateiLoeschen(kontrolle.UnterschriftQSBild.ToCorrectFilePathSigniture());
            }
            if (!string.IsNullOrEmpty(kontrolle.UnterschriftAVBild))
            {
                dateiHelfer?.DateiLoeschen(kontrolle.UnterschriftAVBild.ToCorrectFilePathSigniture());
            }
            new Datenbank<KontrolleModel>().Loeschen(kontrolle.ID);
        }
    }
}
