/*
 * Uploads Kontrolle records with their signatures and criterion images to the server, checks them
 * before upload, backs unsent records up to the server and restores them from it. TransferData
 * stamps the platform and app version, writes a local JSON backup through kontrolleToJSON and
 * hands TransferKontrolleAsync to a background service. That method runs the upload as a chain of
 * HTTP steps whose responses all pass through processHttpResult, repeats the whole chain up to six
 * times, and stops as soon as the stored status reads TRANSFER_CANCELATION. Progress goes out
 * through TransferStateChanged on the main thread, while the Transfering flag, the static
 * TransferCheckResult and the ipsc and service fields are shared between a transfer and the checks
 * that run after it. DoBackup serializes unsent records with the same kontrolleToJSON, DoRestore
 * rebuilds database rows and files from the server copies, and the static connectivity helpers
 * gate these network paths.
 */
using Newtonsoft.Json;
using PCLCrypto;
using Plugin.Connectivity;
using Plugin.Settings;
using LanroRen.Data;
using LanroRen.Data.Interfaces;
using LanroRen.Helpers;
using LanroRen.Helpers.Connectivity;
using LanroRen.Helpers.Providers;
using LanroRen.Models;
using LanroRen.Models.DTOs;
using LanroRen.PasswordManager;
using LanroRen.RestServiceConsumer;
using LanroRen.Utilites.Extensions;
using LanroRen.Utilites.Translation;
using LanroRen.Views;
using LanroRen.Views.Baustellenkontrolle;
using LanroRen.Views.BaustellenkontrolleDetails;
using QSShared.Models;
using QSShared.Models.iOsDTOs;
using QSShared.Models.IosIntegration;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanroRen.Utilites
{
    /// <summary>
    /// Holds the transfer flag, the last check result and the connection objects of a running
    /// transfer. GetInstance hands out one shared instance, but the constructor is public, and
    /// every instance built either way registers itself with BaustellenkontrolleViewModel.
    /// </summary>
    public class KontrolleTransferHelper
    {
        /// <summary>
        /// Signature of TransferStatusChanged; the event carries empty EventArgs, so listeners read
        /// Transfering on the sender to learn the new state.
        /// </summary>
        public delegate void TransferStatusChangedEventHandler(KontrolleTransferHelper sender, EventArgs ea);

        /// <summary>
        /// Raised by the Transfering setter on every assignment, including one that stores the
        /// value it already had.
        /// </summary>
        public event TransferStatusChangedEventHandler TransferStatusChanged;

        private const string updateListViewMessageKey = "UpdateListViewMessage";

        public const string PlausabilityCheckResultMessageKey = "DisplayPlausabilityCheckResult";

        public const string TransferCheckResultMessageKey = "DisplayTransferyCheckResult";

        /// <summary>
        /// Static, so it is shared by all instances; TransferKontrolleAsync overwrites it after a
        /// successful summary step and again at the end of every run, so it always holds the
        /// outcome of the most recent run.
        /// </summary>
        public static CheckResult TransferCheckResult { get; set; }

        public CheckResult PlausabilityCheckResult { get; set; }

        private bool _transfering;

        /// <summary>
        /// Created lazily by GetInstance on its first call; later calls return the same object.
        /// </summary>
        private static KontrolleTransferHelper _Instance { get; set; }
        /// <summary>
        /// Carries per-step progress (ID, percentage, state string and the record itself); raised
        /// only through updateTransferStateInUI, which queues it on the main thread.
        /// </summary>
        public event TransferStateChangedEventHandler TransferStateChanged;

        /// <summary>
        /// Reassigned at the start of every pass of TransferKontrolleAsync, so it reflects the
        /// credentials current at that pass.
        /// </summary>
        ICredentialsService service;

        /// <summary>
        /// Rebuilt on every pass from the current username and URL;
        /// CheckConfigurationDataRefreshNeed and the final status update reuse whatever the last
        /// pass left here.
        /// </summary>
        InfoPortalServiceConsumer ipsc;

        /// <summary>
        /// Per-instance table access used both to store status changes and to re-read the stored
        /// status for the cancellation checks.
        /// </summary>
        private LanroRen.Data.Datenbank<KontrolleModel> dbKontrolle { get; set; } = new Datenbank<KontrolleModel>();

        private void OnTransferStateChanged(TransferStateChangedEventArgs e)
        {
            TransferStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Returns the shared instance, creating it on the first call; DoRestore uses it as the
        /// sender of its reload message.
        /// </summary>
        public static KontrolleTransferHelper GetInstance()
        {
            if (_Instance == null)
            {
                _Instance = new KontrolleTransferHelper();
            }
            return _Instance;
        }

        /// <summary>
        /// Registration happens in the constructor, so every instance, not just the shared one, is
        /// known to the view model.
        /// </summary>
        public KontrolleTransferHelper()
        {
            BaustellenkontrolleViewModel.RegisterAtEvent(this);
        }

        /// <summary>
        /// Stores a full JSON snapshot of the record, images and signatures included, as a
        /// LocalBackupModel row before each upload starts. The name uses the local time formatted
        /// day-full month name-year hour:minute:second, with the month name in the current culture,
        /// plus the Auftraggeber name, so kontrolle.Auftraggeber must not be null.
        /// </summary>
        private void doLocalBackup(KontrolleModel kontrolle)
        {
            var data = kontrolleToJSON(kontrolle);
            var dbBackup = new Datenbank<LocalBackupModel>();
            var backup = new LocalBackupModel() {
                Json = data,
                Bezeichnung = $"Backup_{DateTime.Now.ToString("dd-MMMM-yyyy H:mm:ss")}_{kontrolle.Auftraggeber.Bezeichnung}.json",
                SpeicherDatum = DateTime.Now
            };
            // The second argument is passed as false here, as in most database calls in this
            // class.
            dbBackup.Hinzufuegen(backup, false);
        }

        /// <summary>
        /// Entry point for a single upload. Being async void, it returns at its first await and
        /// nothing it throws afterwards reaches the caller. The record must already be checked (see
        /// PlausibilityCheck); this method only stamps version data, backs the record up locally
        /// and queues the upload.
        /// </summary>
        public async void TransferData(KontrolleModel kontrolle)
        {
            // UWP gets its status update from the view model before anything else, even if the
            // connectivity check below then ends the call.
            if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
            {
                BaustellenkontrolleViewModel.UpdateTransferStatusUWP(kontrolle);
            }

            // A false result (the user has already been alerted) ends the call; an exception from
            // the check is swallowed and the transfer goes ahead.
            try
            {
                if (!await CheckConnectivity())
                {
                    return;
                }
            }
            catch (Exception) { }

            string plattformVersion = string.Empty;
            string appVersion = string.Empty;
            try
            {
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS") { plattformVersion = AppVersions.Ios; }
                else if (Xamarin.Forms.Device.RuntimePlatform == "Android") { plattformVersion = AppVersions.Android; }
                else if (Xamarin.Forms.Device.RuntimePlatform == "UWP") { plattformVersion = AppVersions.Windows; }
                else { plattformVersion = AppVersions.Unknown; }
                // The app version is the assembly version of the assembly that defines
                // Compatibility, parsed from its full name; when no version is found, appVersion
                // stays empty rather than falling back.
                var assembly = typeof(Compatibility).GetTypeInfo().Assembly;
                if (assembly != null && !string.IsNullOrWhiteSpace(assembly.FullName))
                {
                    AssemblyName an = new AssemblyName(assembly.FullName);
                    if(an != null && an.Version != null)
                    {
                        appVersion = an.Version.ToString(); 
                    }
                }
            }
            catch
            {
                plattformVersion = AppVersions.Unknown;
                appVersion = "0.0.0.0";
            }

            // Stamped onto the model before the backup and the DTO are built, so both carry the
            // platform and version.
            kontrolle.Platform = plattformVersion;
            kontrolle.AppVersion = appVersion;

            IBackgroundService service = DependencyService.Get<IBackgroundService>();

            // The local backup is written before the background work is started, so a copy exists
            // even if the upload never succeeds.
            doLocalBackup(kontrolle);
            // The background service receives a factory rather than a running task, together with
            // the record and a translated status text; when the upload actually starts is up to
            // that service.
            service.Start(TransferKontrolle(kontrolle), kontrolle, TranslationModule.GetInstance().Translate("LanroRen.Kontrolle upload is running", "Kontrolle upload is running"));
        }

        /// <summary>
        /// Wraps TransferKontrolleAsync in the delegate shape the background service expects; the
        /// object argument it is called with is ignored.
        /// </summary>
        private Func<object, Task<CheckResult>> TransferKontrolle(KontrolleModel kontrolle)
        {
            return async (o) => {
                return await TransferKontrolleAsync(kontrolle);
            };
        }

        /// <summary>
        /// Returns false when the stored status is TRANSFER_CANCELATION or NEW and true otherwise,
        /// which is the opposite sense of CheckForCancelationRequestByInspection.
        /// </summary>
        private bool checkKontrolleCancelationStatusInDB(KontrolleModel k)
        {
            string kontrolleStatus = dbKontrolle.Laden(k.ID).Status;
            if (kontrolleStatus == "TRANSFER_CANCELATION" || kontrolleStatus == "NEW")
            {
                //Cancelation request by current transfer occured, transfer brakes now corr. new is when consultants refresh page and state changed to new is there
                return false;
            }
            return true;
        }

        /// <summary>
        /// Re-reads the row by ID on every call, so a cancellation written to the database by
        /// another part of the app during the upload is seen at the next check; the in-memory
        /// status of k plays no part.
        /// </summary>
        private bool CheckForCancelationRequestByInspection(KontrolleModel k)
        {
            if (dbKontrolle.Laden(k.ID).Status == "TRANSFER_CANCELATION")
            {
                //Cancelation request occured, current transfer should be cancled in DB.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uploads one record and returns its CheckResult, with TransferStatus set to TRANSFERRED,
        /// NEW (after cancellation) or TRANSFER_FAILED. Each pass logs in, posts the DTO, takes the
        /// page address from the response, sends the AV and QS signatures and every criterion image
        /// to that address, asks for the summary and deletes the server backup. Any exception fails
        /// the pass; a failed pass is repeated after a minute, up to six passes in all. The stored
        /// status is polled between steps for a cancellation request.
        /// </summary>
        public async Task<CheckResult> TransferKontrolleAsync(KontrolleModel kontrolle)
        {
            bool _doingWork = false;
            bool cancelationRequest = false;

            // The stored status is set to IN_TRANSFER before the loop, so a cancellation only
            // counts if it is written after this point.
            updateTransferStateInUI(kontrolle, 0, "IN_TRANSFER");

            this.Transfering = true;

            kontrolle.Status = "IN_TRANSFER";
            dbKontrolle.HinzufügenOderErsetzen(kontrolle, false);

            // Starts as OK; processHttpResult and the catch block are what turn it to false.
            var result = new CheckResult() { CheckIsOK = true, ConfigurationUpdateNeeded = false };

            // The DTO is built once from the record and reused unchanged by every retry pass.
            var kDTO = new KontrolleDTO(kontrolle);

            //Setup Percantage
            double filesInKontrolle = 0;
            double prozPerFile = 0;
            double currentPercentage = 0;
            // Progress steps are one per criterion file plus six fixed steps, each worth 100 /
            // steps percent (double division). With 4 files that is 10 steps of 10 percent: login,
            // post, page address, AV, QS and four images bring it to 90, then the summary request
            // sets 100. Files with a blank path are counted but add no step, and with no files
            // each step is about 16.67 percent.
            filesInKontrolle = filesInKontrolle + kDTO.Rubriken.SelectMany(r => r.Kriterien.SelectMany(k => k.Files)).Count();
            //1 for transport of #kontrolle
            //1 for signature Kontrolleur
            //1 for signature QS
            //1 for transport zysnamenfassung and check
            //1 for generation file on server
            //1 for generation doc
            //1 for DB Update in Client
            filesInKontrolle = filesInKontrolle + 6;
            prozPerFile = 100 / filesInKontrolle;

            // Counts passes; the first pass runs unconditionally because the condition below is
            // true while retry is 0.
            int retry = 0;
            while (retry == 0 || (kontrolle.Status == "TRANSFER_FAILED" && (KontrolleTransferHelper.IsConnectivityOK() || retry > 1) && (result.CheckIsOK == false && cancelationRequest == false)))
            {
                retry++;
                // Only the in-memory status is reset here; it reaches the database at the next
                // HinzufügenOderErsetzen.
                if (kontrolle.Status == "TRANSFER_FAILED")
                {
                    kontrolle.Status = "IN_TRANSFER";
                }
                try
                {
                    // Credentials and the service consumer are fetched fresh on every pass, so a
                    // username or URL changed between passes is used by the next attempt.
                    service = DependencyService.Get<ICredentialsService>();
                    ipsc = new InfoPortalServiceConsumer(service.Username, service.URL);

                    // False only when the login response holds no token; a failing login request
                    // throws and goes straight to the catch block.
                    bool loginOK = await KontrolleTransferHelper.CheckLoginState(service, ipsc);
                    _doingWork = loginOK;
                    // Checked before anything is uploaded, so a cancellation written while the
                    // previous pass was waiting its minute ends the loop without sending.
                    cancelationRequest = CheckForCancelationRequestByInspection(kontrolle);
                    if(cancelationRequest)
                    {
                        break;
                    }
                    if (!_doingWork) {
                        // A failed login counts as a failed pass and is retried like any other
                        // error.
                        throw new Exception("Error: Password change initiated in portal supposed");
                    }
                    currentPercentage = currentPercentage + prozPerFile;
                    updateTransferStateInUI(kontrolle, currentPercentage, "IN_TRANSFER");

                    // Restamped on each pass with local time in the form yyyy-MM-dd HH:mm:ss, so a
                    // retried upload carries the time of its own attempt.
                    kDTO.ScreenShotDatum = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // A missing or zero employee ID is looked up from the local employee table by
                    // login name; if it is still 0, the pass fails before any data is posted.
                    if (kDTO.MitarbeiterID == null || kDTO.MitarbeiterID == 0) { kDTO.MitarbeiterID = GetMitarbeiterID(service); }
                    if (0 == (kDTO.MitarbeiterID ?? 0)) {
                        throw new Exception("Error: Missing MitarbaitID");
                    }

                    // The cancellation check sits between the post and reading its response, so a
                    // cancelled upload leaves the response unread.
                    var resultTransfer = await ipsc.PostKontrolle(kDTO);
                    cancelationRequest = CheckForCancelationRequestByInspection(kontrolle);
                    if (cancelationRequest)
                    {
                        break;
                    }
                    currentPercentage = currentPercentage + prozPerFile;
                    updateTransferStateInUI(kontrolle, currentPercentage, "IN_TRANSFER");

                    // processHttpResult throws on any unsuccessful response; on success its Result
                    // string becomes the page address that every later call in this pass is sent
                    // to.
                    kontrolle.PageAddress = await processHttpResult(resultTransfer, result);
                    currentPercentage = currentPercentage + prozPerFile;
                    updateTransferStateInUI(kontrolle, currentPercentage, "IN_TRANSFER");
                    
                    cancelationRequest = CheckForCancelationRequestByInspection(kontrolle);
                    if (cancelationRequest)
                    {
                        break;
                    }
                    // Stores the record with the new page address and the IN_TRANSFER status.
                    dbKontrolle.HinzufügenOderErsetzen(kontrolle, false);

                    // AV
                    string personCategory = "AV";
                    // The AV signature is only sent when its flag is set and the resolved path is
                    // not empty; the progress step after this block is added either way, so AV and
                    // QS always use one step each.
                    if (kontrolle.UnterschriftAV && !string.IsNullOrEmpty(kontrolle.UnterschriftAVBild.ToCorrectFilePathSigniture()))
                    {
                        var filestreamMO = Xamarin.Forms.DependencyService.Get<ISaveAndLoad>().LoadStream(kontrolle.UnterschriftAVBild.ToCorrectFilePathSigniture());
                        // Sends the signature stream tagged with the category string "AV"; its
                        // response is checked only after the cancellation check.
                        resultTransfer = await ipsc.AddKontrolleUnterschrift(kontrolle.PageAddress, personCategory, filestreamMO);
                        cancelationRequest = CheckForCancelationRequestByInspection(kontrolle);
                        if (cancelationRequest)
                        {
                            break;
                        }
                        await processHttpResult(resultTransfer, result);
                    }
                    currentPercentage = currentPercentage + prozPerFile;
                    updateTransferStateInUI(kontrolle, currentPercentage, "IN_TRANSFER");

                    // QS
                    personCategory = "QS";
                    // Same pattern as the AV block, with category "QS".
                    if (kontrolle.UnterschriftQS && !string.IsNullOrEmpty(kontrolle.UnterschriftQSBild.ToCorrectFilePathSigniture()))
                    {
                        var filestreamMO = Xamarin.Forms.DependencyService.Get<ISaveAndLoad>().LoadStream(kontrolle.UnterschriftQSBild.ToCorrectFilePathSigniture());
                        resultTransfer = await ipsc.AddKontrolleUnterschrift(kontrolle.PageAddress, personCategory, filestreamMO);
                        cancelationRequest = CheckForCancelationRequestByInspection(kontrolle);
                        if (cancelationRequest)
                        {
                            break;
                        }
                        await processHttpResult(resultTransfer, result);
                    }
                    currentPercentage = currentPercentage + prozPerFile;
                    updateTransferStateInUI(kontrolle, currentPercentage, "IN_TRANSFER");

                    //Transfer Kriterumsbilder
                    kontrolle.AnzahlMaengel = 0;
                    // The defect count is reset and recounted from the DTO on every pass, so a
                    // retry does not add to the previous count. A criterion counts when both
                    // Maengel and Pruefbar are -1, and the count is stored only with the Update
                    // after the summary step.
                    foreach (var rubrik in kDTO.Rubriken)
                    {
                        foreach (var kriterium in rubrik.Kriterien)
                        {
                            if (kriterium.Maengel == -1 && kriterium.Pruefbar == -1){
                                    kontrolle.AnzahlMaengel += 1;
                            }
                            // Each file gets its own retry loop of up to six attempts with a
                            // one-second pause between them. After the sixth failure the exception
                            // is rethrown and the whole pass fails, so the next pass starts again
                            // from the login and the post.
                            foreach (var file in kriterium.Files)
                            {
                                bool filesendingsuccess = false;
                                int retryCountFileSending = 0;
                                // Ends either on a successful send or once a cancellation has been
                                // seen, including one seen inside the catch block.
                                while (filesendingsuccess == false && !cancelationRequest)
                                {
                                    retryCountFileSending = retryCountFileSending + 1;
                                    try
                                    {
                                        // A file entry with a blank path is marked as sent without
                                        // any upload and without a progress step.
                                        filesendingsuccess = false;
                                        // Noten
                                        if (!string.IsNullOrWhiteSpace(file.File))
                                        {
                                            // The resolved path is used both to open the stream
                                            // and as the file name sent to the server.
                                            var noteFile = file.File.ToCorrectFilePathPicture();
                                            var noteFilestreamMO = Xamarin.Forms.DependencyService.Get<ISaveAndLoad>().LoadStream(noteFile);
                                            resultTransfer = await ipsc.AddKriteriumBild(kontrolle.PageAddress, noteFile, noteFilestreamMO);
                                            cancelationRequest = CheckForCancelationRequestByInspection(kontrolle);
                                            if (cancelationRequest)
                                            {
                                                // This break leaves only the retry loop; the checks
                                                // after each enclosing loop carry the cancellation
                                                // outward.
                                                break;
                                            }
                                            await processHttpResult(resultTransfer, result);

                                            currentPercentage = currentPercentage + prozPerFile;
                                            updateTransferStateInUI(kontrolle, currentPercentage, "IN_TRANSFER");

                                        }
                                        // Success is set before the second cancellation check, so
                                        // the retry loop ends here whether or not a cancellation
                                        // follows.
                                        filesendingsuccess = true;
                                        cancelationRequest = CheckForCancelationRequestByInspection(kontrolle);
                                        if (cancelationRequest)
                                        {
                                            break;
                                        }
                                    }
                                    catch (Exception excep)
                                    {
                                        // Attempt counting example: attempts 1 to 5 fail, are
                                        // logged and wait one second each; attempt 6 fails and is
                                        // rethrown.
                                        System.Diagnostics.Debug.WriteLine("ERROR sending imagefile " + excep.Message + ". Retry #" + retryCountFileSending.ToString());
                                        filesendingsuccess = false;
                                        cancelationRequest = CheckForCancelationRequestByInspection(kontrolle);
                                        // A cancellation read in this catch stops further attempts
                                        // through the loop condition, unless this was already the
                                        // sixth attempt, which rethrows regardless.
                                        if (retryCountFileSending >= 6)
                                        {
                                            throw;
                                        }

                                        await Task.Delay(1000);
                                    }
                                }
                                // Breaking here and in the two checks below leaves all three image
                                // loops; execution then continues with the summary request, and
                                // the check after it ends the pass.
                                cancelationRequest = CheckForCancelationRequestByInspection(kontrolle);
                                if (cancelationRequest)
                                {
                                    break;
                                }
                            }
                            if (cancelationRequest)
                            {
                                break;
                            }
                        }
                        if (cancelationRequest)
                        {
                            break;
                        }
                    }
                    
                    //Get Zusammenfassungsinformationen from Server (To Check Kontrolle)//
                    resultTransfer = await ipsc.GenerateZusammenfassung(kontrolle.PageAddress);
                    // Progress is set straight to 100 after the summary request, whatever the step
                    // count has reached.
                    updateTransferStateInUI(kontrolle, 100, "IN_TRANSFER");
                    cancelationRequest = CheckForCancelationRequestByInspection(kontrolle);
                    if (cancelationRequest)
                    {
                        break;
                    }
                    await processHttpResult(resultTransfer, result);
                    cancelationRequest = CheckForCancelationRequestByInspection(kontrolle);
                    if (cancelationRequest)
                    {
                        break;
                    }
                    // The summary response has passed processHttpResult, so the upload is
                    // complete; Uebertragen is stored here while the status is still IN_TRANSFER,
                    // and the final status is written after the loop.
                    TransferCheckResult = result;
                    Transfering = false;
                    kontrolle.Uebertragen = true;

                    dbKontrolle.Update(kontrolle, false);

                    // KontrolleSicherungID is assigned by DoBackup; when a server backup exists
                    // for this record it is deleted once the upload is through.
                    if (!string.IsNullOrEmpty(kontrolle.KontrolleSicherungID))
                    {
                        await ipsc.DeleteSicherung(kontrolle.KontrolleSicherungID);
                        cancelationRequest = CheckForCancelationRequestByInspection(kontrolle);
                        if (cancelationRequest)
                        {
                            break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Marks the pass as failed, resets progress to 0 and pauses one second. The
                    // exception text is put in front of whatever result.Message already holds, so
                    // texts from earlier steps and passes stay in the message.
                    result.CheckIsOK = false;
                    updateTransferStateInUI(kontrolle, 0, "TRANSFER_FAILED");
                    result.Message = ex.Message + result.Message;
                    kontrolle.Status = "TRANSFER_FAILED";
                    currentPercentage = 0;
                    await Task.Delay(1000);
                    // When the error text contains the translated MeldungAuftraggeberEntzogen
                    // message, no further passes are made.
                    if (ex.Message.Contains(TranslationModule.GetInstance().Translate("LanroRen.MeldungAuftraggeberEntzogen", "MeldungAuftraggeberEntzogen"))) { break; }
                }

                // Every failed pass that is not cancelled waits 60 seconds, including the sixth,
                // before the retry limit below ends the loop.
                if (!result.CheckIsOK && !cancelationRequest) {  await Task.Delay(60000); }
                // Caps the loop at six passes, and ends it at once after a cancellation seen in a
                // failed pass.
                if (!result.CheckIsOK && (retry >= 6 || cancelationRequest)) { break; }
            }

            try
            {
                // Runs after every transfer, successful or not, using the ipsc left by the last
                // pass.
                result.ConfigurationUpdateNeeded = await CheckConfigurationDataRefreshNeed();

                // The page address is saved before the failure and cancellation branches clear it,
                // so the server is still told the final status of the page it created.
                string pageAdress = kontrolle.PageAddress;

                // A cancellation wins even over an OK result: the record returns to NEW, as not
                // transferred and without a page address, which also replaces TRANSFER_CANCELATION
                // in the database.
                if (result.CheckIsOK && !cancelationRequest) { kontrolle.Status = "TRANSFERRED"; }
                else if(cancelationRequest){
                    kontrolle.Status = "NEW";
                    kontrolle.Uebertragen = false;
                    kontrolle.PageAddress = string.Empty;
                }
                else { 
                    kontrolle.Status = "TRANSFER_FAILED";
                    kontrolle.Uebertragen = false;
                    kontrolle.PageAddress = string.Empty;
                }

                // The server is told the final status only if the last pass logged in and the
                // connection is still good; any exception in this block is swallowed, and
                // Transfering is reset in finally either way.
                dbKontrolle.Update(kontrolle, false);
                if (_doingWork && KontrolleTransferHelper.IsConnectivityOK()) {
                    await ipsc.UpdateTransferStatus(pageAdress, kontrolle.Status);
                }
            }
            catch (Exception) { }
            finally
            {
                Transfering = false;
            }
            // Taken from the in-memory status, so it is set even if the database update above
            // threw.
            result.TransferStatus = kontrolle.Status;
            TransferCheckResult = result;
            return result;
        }

        /// <summary>
        /// Queues the progress event on the main thread and returns immediately, so handlers run
        /// after the caller has already moved on.
        /// </summary>
        private void updateTransferStateInUI(KontrolleModel k, double percantage, string transferState = "IN_TRANSFER")
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OnTransferStateChanged(new TransferStateChangedEventArgs() { KontrolleID = k.ID, TransferStateInPersent = percantage, TransferState = transferState, Kontrolle = k });
            });
        }

        /// <summary>
        /// Finds the local employee whose e-mail matches the login name, ignoring case, and returns
        /// the ID of the first match. No match, an ID of 0 or a load error (which is also shown to
        /// the user) give 0, which TransferKontrolleAsync treats as a failure.
        /// </summary>
        private int GetMitarbeiterID(ICredentialsService CredService)
        {
            var usr = CredService.Username;
            try
            {
                var mitarbeiter = new Datenbank<MitarbeiterModel>().Laden(ma => CredService.Username.Equals(ma.Email, StringComparison.OrdinalIgnoreCase), false).FirstOrDefault();
                if (mitarbeiter != null && mitarbeiter.ID != 0)
                {
                    return mitarbeiter.ID;
                }
            }
            catch (Exception ex) { ExceptionHelper.DisplayErrorMessage(TranslationModule.GetInstance().Translate("LanroRen.BenutzerdatenLesen", "Reading user data"), ex); }
            return 0;
        }

        /// <summary>
        /// Set to true when a transfer starts and to false at its end; PlausibilityCheck refuses a
        /// second upload on the same instance while it is true.
        /// </summary>
        public bool Transfering
        {
            get
            {
                return _transfering;
            }
            set
            {
                _transfering = value;

                if (TransferStatusChanged != null)
                {
                    TransferStatusChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Recomputes the record's defect count and checked flag from its rubriken. Both are reset
        /// first, so a record without loaded rubriken and without forceDBReload ends with 0 and
        /// false. Example: two rubriken with 2 and 1 defects and PruefFlag 0 and 1 give
        /// AnzahlMaengel 3 and Geprueft true.
        /// </summary>
        public static void LadeKontrollKriterien(KontrolleModel kontrolle, bool forceDBReload)
        {
            if (kontrolle == null)
            {
                return;
            }

            kontrolle.AnzahlMaengel = 0;
            kontrolle.Geprueft = false;

            if (kontrolle.KontrollRubricken == null && forceDBReload == false)
            {
                return;
            }

            if (forceDBReload)
            {
                LadeKontrollRubriken(kontrolle);
            }

            if (kontrolle.KontrollRubricken != null)
            {
                // The rubriken list itself is the lock object, held across the database calls for
                // every rubrik.
                lock (kontrolle.KontrollRubricken)
                {
                    foreach (var rubrik in kontrolle.KontrollRubricken)
                    {
                        LadeKontrollRubrikKriterien(rubrik, forceDBReload);
                        kontrolle.AnzahlMaengel += rubrik.AnzahlMaengel;
                        kontrolle.Geprueft |= rubrik.PruefFlag == 1;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the rubriken list with those rows of the record that have at least one
        /// criterion; the inner join drops rubriken without criteria, and distinct removes the
        /// duplicates the join produces when a rubrik has several criteria.
        /// </summary>
        internal static void LadeKontrollRubriken(KontrolleModel kontrolle)
        {
            kontrolle.KontrollRubricken = Datenbank.verbindung.Query<KontrolleRubrikModel>(
                "SELECT distinct kr.* " +
                "FROM [KontrolleRubrikModel] kr " +
                "INNER JOIN [KontrolleKriteriumModel] kk " +
                "ON kk.KontrolleRubrikID=kr.ID " + 
                "WHERE kr.KontrolleID=?",
                kontrolle.ID);
        }

        /// <summary>
        /// Sets a rubrik's defect count, reloading its criteria first when forceDBReload is set.
        /// The count is queried from the database even when the criteria are not reloaded, and
        /// counts criteria with both PruefFlag and MaengelFlag equal to 1.
        /// </summary>
        internal static void LadeKontrollRubrikKriterien(KontrolleRubrikModel rubrik, bool forceDBReload)
        {
            if (rubrik == null)
            {
                return;
            }

            rubrik.AnzahlMaengel = 0;

            // Without loaded criteria and without a reload, the rubrik keeps the count of 0 set
            // just above.
            if (rubrik.KontrollKriterien == null && forceDBReload == false)
            {
                return;
            }

            if (forceDBReload)
            {
                rubrik.KontrollKriterien = Datenbank.verbindung.Query<KontrolleKriteriumModel>("select * from KontrolleKriteriumModel where KontrolleRubrikID=?", rubrik.ID);
            }

            rubrik.AnzahlMaengel = Datenbank.verbindung.ExecuteScalar<int>("select count(*) from KontrolleKriteriumModel where PruefFlag=1 and MaengelFlag=1 and KontrolleRubrikID=?", rubrik.ID);
        }

        /// <summary>
        /// True only when the record has at least one rubrik and every rubrik has PruefFlag 1. A
        /// null or empty list is loaded from the database first, which also replaces
        /// KontrollRubricken on the passed record.
        /// </summary>
        internal bool IsZusammenfassungAvailable(KontrolleModel Kontrolle)
        {
            bool Result = true;

            if (Kontrolle.KontrollRubricken == null || Kontrolle.KontrollRubricken.Count <= 0)
            {
                LadeKontrollRubriken(Kontrolle);
            }

            if (Kontrolle.KontrollRubricken != null && Kontrolle.KontrollRubricken.Count > 0)
            {
                foreach (var r in Kontrolle.KontrollRubricken)
                {
                    if (r.PruefFlag != 1)
                    {
                        Result = false;
                        break;
                    }
                }
            }
            else
            {
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Runs the upload preconditions in a fixed order and returns at the first one that fails,
        /// so only that one message reaches the user. A record that passes every check comes back
        /// with CheckIsOK true and no message.
        /// </summary>
        public CheckResult PlausibilityCheck(KontrolleModel kontrolle)
        {
            CheckResult cR = new CheckResult() { CheckIsOK = true };

            // A record whose cancellation is still pending cannot be uploaded again until the
            // transfer has reset it.
            if(kontrolle.Status == "TRANSFER_CANCELATION")
            {
                cR.CheckIsOK = false;
                cR.Message = "Cancellation in progress";
                return cR;
            }

            // Checks this instance's flag only, so a transfer running on another instance is not
            // seen here.
            if (Transfering)
            {
                cR.CheckIsOK = false;
                cR.Message = TranslationModule.GetInstance().Translate("LanroRen.Übertragung läuft bereits", "The transfer is already running");

                return cR;
            }

            if (kontrolle.Uebertragen)
            {
                cR.CheckIsOK = false;
                cR.Message = TranslationModule.GetInstance().Translate("LanroRen.Kontrolle wurde schon an den Server übertragen", "Already transfered to server");

                return cR;
            }

            // Also loads the rubriken from the database when none are loaded, which the rubrik
            // checks further down rely on.
            if (!IsZusammenfassungAvailable(kontrolle))
            {
                cR.CheckIsOK = false;
                cR.Message = TranslationModule.GetInstance().Translate("LanroRen.Bitte schließen Sie erst alle Rubriken in dieser Kontrolle ab!", "LanroRen.Bitte schließen Sie erst alle Rubriken in dieser Kontrolle ab!");
                return cR;
            }

            if (kontrolle.AuftraggeberID <= 0)
            {
                cR.CheckIsOK = false;
                cR.Message = TranslationModule.GetInstance().Translate("LanroRen.Bitte wählen Sie zuerst einen Auftraggeber aus!", "First, set up Auftraggeber.");

                return cR;
            }

            if (kontrolle.BaustellenArtID <= 0)
            {
                cR.CheckIsOK = false;
                cR.Message = TranslationModule.GetInstance().Translate("LanroRen.Bitte wählen Sie zuerst eine Baustellenart aus!", "First, set up Baustellen Art.");

                return cR;
            }

            if (kontrolle.FirmaID <= 0)
            {
                cR.CheckIsOK = false;
                cR.Message = TranslationModule.GetInstance().Translate("LanroRen.Bitte wählen Sie zuerst eine Firma aus!", "First, set up Firma.");

                return cR;
            }

            if (kontrolle.KontrolleAnsprechpartner == null || kontrolle.KontrolleAnsprechpartner.Count <= 0)
            {
                cR.CheckIsOK = false;
                cR.Message = TranslationModule.GetInstance().Translate("LanroRen.Bitte wählen Sie zuerst mindestens einen Ansprechpartner aus!", "First, set up at least one Anspechpartner.");

                return cR;
            }

            // For this and several later fields the message uses the client-specific field label:
            // the labels for the record's Auftraggeber are loaded and passed to
            // FieldLabelConverter. Any exception during that lookup leaves the literal field name
            // in the message.
            if (kontrolle.KontrollArtID == null || kontrolle.KontrollArtID <= 0)
            {
                cR.CheckIsOK = false;

                string name = "KontrollArt";
                try
                {
                    FieldLabelConverter FieldLabelCreator = new FieldLabelConverter();
                    IEnumerable<ClientFieldLabelModel> audi = new Datenbank<ClientFieldLabelModel>().Laden(p => { return p.ClientID == kontrolle.AuftraggeberID; }, true).ToList();
                    name = (string)FieldLabelCreator.Convert(audi, typeof(string), "KontrollArt", System.Globalization.CultureInfo.CurrentUICulture);
                }catch(System.Exception ex) { }

                // The translated template has one {0} placeholder, filled with the field label.
                cR.Message = Utils.SaveFormat(TranslationModule.Trans("LanroRen.InfoMandatoryFieldMissing", "Bitte geben Sie einen Wert für folgendes Feld an: {0}"), name);

                return cR;
            }

            if (kontrolle.VerrechnungsPositionID == null || kontrolle.VerrechnungsPositionID <= 0)
            {
                cR.CheckIsOK = false;

                string name = "VerrechnungsPosition";
                try
                {
                    FieldLabelConverter FieldLabelCreator = new FieldLabelConverter();
                    IEnumerable<ClientFieldLabelModel> audi = new Datenbank<ClientFieldLabelModel>().Laden(p => { return p.ClientID == kontrolle.AuftraggeberID; }, true).ToList();
                    name = (string)FieldLabelCreator.Convert(audi, typeof(string), "VerrechnungsPosition", System.Globalization.CultureInfo.CurrentUICulture);
                }
                catch (System.Exception ex) { }

                cR.Message = Utils.SaveFormat(TranslationModule.Trans("LanroRen.InfoMandatoryFieldMissing", "Bitte geben Sie einen Wert für folgendes Feld an: {0}"), name);

                return cR;
            }

            if (String.IsNullOrWhiteSpace(kontrolle.AuftragsNummer))
            {
                string name = "Auftragsnummer";
                try
                {
                    FieldLabelConverter FieldLabelCreator = new FieldLabelConverter();
                    IEnumerable<ClientFieldLabelModel> audi = new Datenbank<ClientFieldLabelModel>().Laden(p => { return p.ClientID == kontrolle.AuftraggeberID; }, true).ToList();
                    name = (string)FieldLabelCreator.Convert(audi, typeof(string), "Auftragsnummer", System.Globalization.CultureInfo.CurrentUICulture);
                }
                catch (System.Exception ex) { }

                cR.CheckIsOK = false;
                cR.Message = Utils.SaveFormat(TranslationModule.Trans("LanroRen.InfoMandatoryFieldMissing", "Bitte geben Sie einen Wert für folgendes Feld an: {0}"), name);

                return cR;
            }

            // Unlike the fields above, these mandatory fields use fixed names in the message, with
            // no label lookup.
            if (String.IsNullOrWhiteSpace(kontrolle.Arbeitsverantwortlicher))
            {
                cR.CheckIsOK = false;
                cR.Message = Utils.SaveFormat(TranslationModule.Trans("LanroRen.InfoMandatoryFieldMissing", "Bitte geben Sie einen Wert für folgendes Feld an: {0}"), "Arbeitsverantwortlicher");

                return cR;
            }

            if (String.IsNullOrWhiteSpace(kontrolle.Baumassnahme))
            {
                cR.CheckIsOK = false;
                cR.Message = Utils.SaveFormat(TranslationModule.Trans("LanroRen.InfoMandatoryFieldMissing", "Bitte geben Sie einen Wert für folgendes Feld an: {0}"), "Baumaßnahme");

                return cR;
            }

            if (String.IsNullOrWhiteSpace(kontrolle.OrtName))
            {
                cR.CheckIsOK = false;
                cR.Message = TranslationModule.GetInstance().Translate("LanroRen.InfoMandatoryFieldMissingCity", "First, set up city.");

                return cR;
            }

            if (String.IsNullOrWhiteSpace(kontrolle.OrtPlz))
            {
                cR.CheckIsOK = false;
                cR.Message = TranslationModule.GetInstance().Translate("LanroRen.InfoMandatoryFieldMissingPostalCode", "First, set up postal code.");

                return cR;
            }

            if (String.IsNullOrWhiteSpace(kontrolle.Strasse))
            {
                string name = "Strasse";
                try
                {
                    FieldLabelConverter FieldLabelCreator = new FieldLabelConverter();
                    IEnumerable<ClientFieldLabelModel> audi = new Datenbank<ClientFieldLabelModel>().Laden(p => { return p.ClientID == kontrolle.AuftraggeberID; }, true).ToList();
                    name = (string)FieldLabelCreator.Convert(audi, typeof(string), "Strasse", System.Globalization.CultureInfo.CurrentUICulture);
                }
                catch (System.Exception ex) { }

                cR.CheckIsOK = false;
                cR.Message = Utils.SaveFormat(TranslationModule.Trans("LanroRen.InfoMandatoryFieldMissing", "Bitte geben Sie einen Wert für folgendes Feld an: {0}"), name);

                return cR;
            }

            if (kontrolle.KontrollRubricken == null || kontrolle.KontrollRubricken.Count <= 0)
            {
                cR.CheckIsOK = false;
                cR.Message = TranslationModule.GetInstance().Translate("LanroRen.Bitte beenden Sie zuerst die Kontrolle!", "First, finish the Kontrolle.");

                return cR;
            }

            if (kontrolle.KontrollRubricken.Any(r => r.PruefFlag != 1))
            {
                cR.CheckIsOK = false;
                cR.Message = TranslationModule.GetInstance().Translate("LanroRen.Bitte schließen Sie erst alle Rubriken in dieser Kontrolle ab!", "First, finish all Rubriks in the Kontrolle.");

                return cR;
            }

            // Only the QS signature is mandatory; the AV signature is sent when present but never
            // required.
            if (!kontrolle.UnterschriftQS || kontrolle.UnterschriftQSBild == null)
            {
                cR.CheckIsOK = false;
                cR.Message = TranslationModule.GetInstance().Translate("LanroRen.Bitte unterschreiben Sie die Kontrolle zuerst!", "First, sign the Kontrolle.");

                return cR;
            }


            return cR;
        }

        /// <summary>
        /// Logs in again only when there is no token or its expiry time has passed against UTC now;
        /// a token that is still unexpired is kept. Returns false when the login response
        /// deserializes to null; a failing request or read throws to the caller.
        /// </summary>
        public static async Task<bool> CheckLoginState(ICredentialsService service, InfoPortalServiceConsumer ipsc)
        {
            //Check Expirydatetime ignore status (IsValid):
            if (service.Token == null || service.Token.ExpiryDateTime < System.DateTime.UtcNow)
            {
                var result = await ipsc.PostUserLogin(new ValidateUserModel() { Username = service.Username, Password = service.Password },false);
                var token = await result.Content.ReadAsAsync<UserTokenModel>();
                if(token == null)
                {
                    return false;
                }
                service.Token = token;
            }
            return true;
        }

        /// <summary>
        /// Same expiry test as CheckLoginState, but stores whatever PostUserLoginInvoke returns,
        /// null included, and reports nothing back.
        /// </summary>
        public static async Task EnsureLogin(ICredentialsService service, InfoPortalServiceConsumer ipsc)
        {
            //Check Expirydatetime ignore status (IsValid):
            if (service.Token == null || service.Token.ExpiryDateTime < System.DateTime.UtcNow)
            {
                var token = await ipsc.PostUserLoginInvoke(new ValidateUserModel() { Username = service.Username, Password = service.Password });
                service.Token = token;
            }
        }

        /// <summary>
        /// Turns one server response into the shared CheckResult and returns the page address. A
        /// 200 response is read as MdeServiceResultDTO, and its Success flag decides the outcome;
        /// any other status fails with the reason phrase. On failure an HttpRequestException
        /// carrying the message is thrown, so callers only get a return value after success, and
        /// CheckIsOK reflects the last response handled.
        /// </summary>
        private async Task<string> processHttpResult(HttpResponseMessage result, CheckResult bckCheckResult)
        {
            string kontrollePageAddress = null;

            if (result.StatusCode == HttpStatusCode.OK)
            {
                bckCheckResult.Message = result.ReasonPhrase;

                var jsonResult = await result.Content.ReadAsStringAsync();
                var deserializedMDEservice = JsonConvert.DeserializeObject<MdeServiceResultDTO>(jsonResult);
                if (deserializedMDEservice.Success)
                {
                    bckCheckResult.CheckIsOK = true;
                    bckCheckResult.Message = deserializedMDEservice.Message;
                    // Only the response to the first post carries the page address that
                    // TransferKontrolleAsync keeps; the other callers ignore the return value.
                    kontrollePageAddress = deserializedMDEservice.Result;
                }
                else
                {
                    bckCheckResult.CheckIsOK = false;
                    bckCheckResult.Message = deserializedMDEservice.Message;
                }
            }
            else if (result.StatusCode == HttpStatusCode.InternalServerError)
            {
                bckCheckResult.CheckIsOK = false;
                bckCheckResult.Message = result.ReasonPhrase;

                // The response body is read in both failure branches, but only the reason phrase
                // goes into the message.
                var reason = await result.Content.ReadAsStringAsync();
            }
            else
            {
                bckCheckResult.CheckIsOK = false;
                bckCheckResult.Message = result.ReasonPhrase;

                var reason = await result.Content.ReadAsStringAsync();
            }

            if (!bckCheckResult.CheckIsOK)
            {
                throw new HttpRequestException(bckCheckResult.Message);
            }
            return kontrollePageAddress;
        }

        /// <summary>
        /// Returns every record not yet marked as transferred.
        /// </summary>
        internal static IEnumerable<KontrolleModel> GetOffeneKontrollen()
        {
            return new Datenbank<KontrolleModel>().Laden(k => k.Uebertragen == false, false);
        }

        
        /// <summary>
        /// Uploads all records that are not transferred and not backed up since now, limited to
        /// those whose Auftraggeber exists locally, in one call. The result is true only when the
        /// employee ID was found and the upload did not throw; offline, no employee ID or any error
        /// give false, and errors are also shown in an alert. pVersion is parsed with the current
        /// culture's number format, and text that cannot be parsed gives version 0.
        /// </summary>
        public static async Task<bool> DoBackup(string pVersion, InfoPortalServiceConsumer ipsc, bool silent)
        {
            var _doingBackup = true;
            var backupErfolgreich = false;

            try
            {
                if (!await CheckConnectivity())
                {
                    return false;
                }
                // Fetches a new token only if the stored one is missing or expired.
                await EnsureLogin(DependencyService.Get<ICredentialsService>(), ipsc);

                var backupTimestamp = DateTime.Now;
                var credService = DependencyService.Get<ICredentialsService>();
                var mitarbeiterID = new Datenbank<MitarbeiterModel>().Laden(ma => credService.Username.Equals(ma.Email, StringComparison.CurrentCultureIgnoreCase), false).Select(ma => ma.ID).FirstOrDefault();
                var dbKontrolle = new Datenbank<KontrolleModel>();
                // A record backed up in an earlier run has a timestamp older than this run's, so
                // it is included again.
                var kontrollen = dbKontrolle.Laden(km => km.Uebertragen == false && (km.SicherungZeitstempel == null || km.SicherungZeitstempel < backupTimestamp), true)?.ToList();
                var dbAuftraggeber = new Datenbank<AuftraggeberModel>();
                var auftraggeberModels = dbAuftraggeber.Query<AuftraggeberModel>("SELECT * FROM AuftraggeberModel");
                var existingKontrolleToBackup = new List<KontrolleModel>();
                // Records whose Auftraggeber is no longer in the local table are dropped from the
                // backup.
                foreach (var kontrole in kontrollen)
                {
                    var aktive = auftraggeberModels.Any(a => a.ID == kontrole.AuftraggeberID);
                    if (aktive) { existingKontrolleToBackup.Add(kontrole); }
                }
                kontrollen = existingKontrolleToBackup;
                if (kontrollen != null && mitarbeiterID > 0)
                {
                    await Task.Run(async () =>
                    {
                        try
                        {
                            List<KontrolleSicherungModel> kontrolleSicherungen = new List<KontrolleSicherungModel>();
                            foreach (var kontrolle in kontrollen)
                            {
                                string kontrolleSicherungID = string.Empty;
                                // A record keeps its backup ID once it has both a timestamp and an
                                // ID, so later backups of it use the same ID that
                                // TransferKontrolleAsync and DoRestore look up.
                                if (kontrolle.SicherungZeitstempel == null || string.IsNullOrEmpty(kontrolle.KontrolleSicherungID))
                                {
                                    kontrolleSicherungID = Guid.NewGuid().ToString();
                                    kontrolle.KontrolleSicherungID = kontrolleSicherungID;
                                }
                                else { kontrolleSicherungID = kontrolle.KontrolleSicherungID; }

                                kontrolle.SicherungZeitstempel = backupTimestamp;

                                // The new timestamp and ID are stored locally before the upload,
                                // so they remain even if PostSicherungAll fails.
                                dbKontrolle.Update(kontrolle, false);
                                string jsonKontrolle = kontrolleToJSON(kontrolle);
                                byte[] byteArray = Encoding.UTF8.GetBytes(jsonKontrolle);
                                double vD = 0;
                                double.TryParse(pVersion, out vD);
                                kontrolleSicherungen.Add(new KontrolleSicherungModel {
                                    MitarbeiterID = mitarbeiterID,
                                    SicherungZeitstempel = backupTimestamp,
                                    Content = byteArray,
                                    KontrolleSicherungID = kontrolleSicherungID,
                                    Version = vD,
                                    KontrolleAuftraggeberID = kontrolle.AuftraggeberID
                                });
                            }

                            await ipsc.PostSicherungAll(kontrolleSicherungen);

                        }
                        catch (Exception ex)
                        {
                            // An error inside the background work is shown on the main thread and
                            // makes the method return false.
                            Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current.MainPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Error!", "Fatal Error"), ex.Message + "\n" + ex.StackTrace, TranslationModule.GetInstance().Translate("LanroRen.OK", "OK")));
                            _doingBackup = false;
                        }
                    });

                    // The success alert shows the number of records sent and is skipped in silent
                    // mode; it is not awaited.
                    if(_doingBackup && !silent){
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Backup", "Backup"), String.Format(TranslationModule.GetInstance().Translate("LanroRen.Backup von {0} Kontrollen erfolgreich abgeschlossen", "Backup von {0} Kontrollen erfolgreich abgeschlossen"), kontrollen.Count), TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
                    }
                    backupErfolgreich = _doingBackup;
                    _doingBackup = false;
                }
                else
                {
                    _doingBackup = false;
                }

            }
            catch (Exception ex) { Xamarin.Forms.Application.Current.MainPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Error!", "Fatal Error"), ex.Message + "\n" + ex.StackTrace, TranslationModule.GetInstance().Translate("LanroRen.OK", "OK")); }
            finally { _doingBackup = false; }

            return backupErfolgreich;
        }

        /// <summary>
        /// Builds the JSON snapshot used by both the local backup and the server backup. The
        /// signature images are read as bytes when their flag is set and the path is not empty, and
        /// every note file of the loaded criteria is read into a dictionary keyed by its resolved
        /// picture path. Two note files resolving to the same path make Dictionary.Add throw.
        /// </summary>
        private static string kontrolleToJSON(KontrolleModel kontrolle)
        {
            var files = new Dictionary<string, byte[]>();
            byte[] qsPicture = null;
            byte[] avPicture = null;
            ISaveAndLoad saveAndLoad = DependencyService.Get<ISaveAndLoad>();

            if (kontrolle.UnterschriftQS && !string.IsNullOrEmpty(kontrolle.UnterschriftQSBild))
            {
                qsPicture = saveAndLoad.LoadStream(kontrolle.UnterschriftQSBild.ToCorrectFilePathSigniture()).ToByteArray();
            }

            if (kontrolle.UnterschriftAV && !string.IsNullOrEmpty(kontrolle.UnterschriftAVBild))
            {
                avPicture = saveAndLoad.LoadStream(kontrolle.UnterschriftAVBild.ToCorrectFilePathSigniture()).ToByteArray();
            }

            // Walks only the rubriken and criteria already loaded on the record; criteria are not
            // reloaded here.
            if (kontrolle.KontrollRubricken != null)
            {
                foreach (var r in kontrolle.KontrollRubricken)
                {
                    if (r.KontrollKriterien != null)
                    {
                        foreach (var k in r.KontrollKriterien)
                        {
                            // Uses the criterion's loaded note files, or queries them by criterion
                            // ID when that list is null.
                            var noteFiles = k.KontrolleKriteriumNoteFiles ?? new Datenbank<KontrolleKriteriumNoteFileModel>().Laden(nf => nf.KontrolleKriteriumID == k.ID).ToList();
                            if (noteFiles != null)
                            {
                                foreach (var p in noteFiles)
                                {
                                    if (!String.IsNullOrWhiteSpace(p.File))
                                    {
                                        files.Add(p.File.ToCorrectFilePathPicture(), saveAndLoad.LoadStream(p.File.ToCorrectFilePathPicture()).ToByteArray());
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The record is cast down to TransferKontrolleModel so the image bytes can travel in
            // the same JSON object.
            var transferKontrolle = kontrolle.DownCast<TransferKontrolleModel, LanroRen.Models.KontrolleModel>();
            transferKontrolle.Images = files;
            transferKontrolle.QSBild = qsPicture;
            transferKontrolle.AVBild = avPicture;

            return JsonConvert.SerializeObject(transferKontrolle);
        }

        /// <summary>
        /// Downloads every server backup and restores each one that is valid and not older than the
        /// matching local record. A matching local record is deleted with its contacts, rubriken,
        /// criteria and note files, then the backup is inserted as new rows and its signature and
        /// image bytes are written back as files. The user sees the number restored or a no-backup
        /// message; network errors and other errors are reported separately.
        /// </summary>
        public static async Task DoRestore(InfoPortalServiceConsumer ipsc)
        {
            try
            {
                if (await CheckConnectivity())
                {
                    ISaveAndLoad saveAndLoad = DependencyService.Get<ISaveAndLoad>();
                    var dbKontrolle = new Datenbank<KontrolleModel>();

                    await EnsureLogin(DependencyService.Get<ICredentialsService>(), ipsc);
                    List<KontrolleSicherungModel> kontrolleSicherungen = await ipsc.GetSicherung(); 
                    Datenbank<KontrolleRubrikModel> dbkontrolleRubrik = null;
                    Datenbank<KontrolleKriteriumModel> dbkontrolleKriterium = null;
                    Datenbank<KontrolleKriteriumNoteFileModel> dbkontrolleKriteriumNoteFile = null;
                    int counter = 0;

                    foreach(var kontrolleSicherung in kontrolleSicherungen)
                    {
                        //Entferne bestehende Backups
                        byte[] content = kontrolleSicherung.Content;
                        // The backup content is UTF-8 JSON as written by kontrolleToJSON.
                        TransferKontrolleModel controlModel = JsonConvert.DeserializeObject<TransferKontrolleModel>(Encoding.UTF8.GetString(content, 0, content.Length));
                        // All local records are reloaded for every backup, so the deletions and
                        // inserts of earlier iterations are visible here.
                        var kontrolleEntrys = dbKontrolle.Laden(true);
                        //variables to define wether a restore should be done or if the KontrollSicherungs is to old or the actual kontrolle (for the KontrolleSicherungID has been removed) has been edited in a wrong way and is to new
                        //restore is only done wen both conditions are false!
                        var currentKontrolleEntryTobeOverwritten = kontrolleEntrys.FirstOrDefault(km => km.KontrolleSicherungID == kontrolleSicherung.KontrolleSicherungID && ((kontrolleSicherung.SicherungZeitstempel - (DateTime)km.SicherungZeitstempel).TotalMilliseconds >= 0));
                        // Example: a backup stamped T against a local record with the same backup
                        // ID stamped T gives a difference of 0, so that record is replaced. A
                        // local stamp later than T leaves currentKontrolleEntryTobeOverwritten
                        // null while removedKontrolleEntry is set, so the backup is skipped.
                        var removedKontrolleEntry = kontrolleEntrys.FirstOrDefault(km => km.KontrolleSicherungID == kontrolleSicherung.KontrolleSicherungID);
                        // Restores when a local record can be replaced or when no local record
                        // carries this backup ID at all.
                        if (ValidateRestoredKontrolle(controlModel.UpCast<KontrolleModel, TransferKontrolleModel>()) && (currentKontrolleEntryTobeOverwritten != null || removedKontrolleEntry == null))
                        {
                            if (currentKontrolleEntryTobeOverwritten != null)
                            {
                                //Ansprechpartner dekl. Kontrollen
                                if (currentKontrolleEntryTobeOverwritten.KontrolleAnsprechpartner != null && currentKontrolleEntryTobeOverwritten.KontrolleAnsprechpartner.Count > 0)
                                {
                                    // The old rows are deleted from the child lists the loaded
                                    // record carries, children before parents, and the record
                                    // itself last.
                                    Datenbank<KontrolleAnsprechpartnerModel> dbKontrolleAnsprechpartner = new Datenbank<KontrolleAnsprechpartnerModel>();
                                    foreach (var ap in currentKontrolleEntryTobeOverwritten.KontrolleAnsprechpartner)
                                    {
                                        dbKontrolleAnsprechpartner.Loeschen(ap.ID);
                                    }
                                }
                                //Kontrolle Rubrik
                                if (currentKontrolleEntryTobeOverwritten.KontrollRubricken != null && currentKontrolleEntryTobeOverwritten.KontrollRubricken.Count > 0)
                                {
                                    dbkontrolleRubrik = new Datenbank<KontrolleRubrikModel>();
                                    dbkontrolleKriterium = new Datenbank<KontrolleKriteriumModel>();
                                    dbkontrolleKriteriumNoteFile = new Datenbank<KontrolleKriteriumNoteFileModel>();

                                    foreach (var r in currentKontrolleEntryTobeOverwritten.KontrollRubricken)
                                    {
                                        if (r.KontrollKriterien != null)
                                        {
                                            foreach (var k in r.KontrollKriterien)
                                            {
                                                if (k.KontrolleKriteriumNoteFiles != null && k.KontrolleKriteriumNoteFiles.Count > 0)
                                                {
                                                    foreach (var p in k.KontrolleKriteriumNoteFiles)
                                                    {
                                                        dbkontrolleKriteriumNoteFile.Loeschen(p.ID);
                                                    }
                                                }
                                                dbkontrolleKriterium.Loeschen(k.ID);
                                            }
                                        }
                                        dbkontrolleRubrik.Loeschen(r.ID);
                                    }
                                }
                                dbKontrolle.Loeschen(currentKontrolleEntryTobeOverwritten.ID);
                            }
                            // Counts restored backups for the final message.
                            counter = counter + 1;

                            //write DB
                            var kontrolle = controlModel.UpCast<KontrolleModel, TransferKontrolleModel>();
                            // Rows are inserted parent first: each insert's ID is copied down to
                            // its children, so every contact, rubrik, criterion and note file
                            // points at the row just inserted.
                            if (kontrolle != null)
                            {
                                dbKontrolle.Hinzufuegen(kontrolle, false);
                                // The ID of the inserted record is copied to controlModel, whose
                                // child lists are the ones inserted below.
                                controlModel.ID = kontrolle.ID;

                                // Iterated without a null check, so a backup without a contact
                                // list ends the whole restore in the outer catch.
                                foreach (var a in controlModel.KontrolleAnsprechpartner) { a.KontrolleID = controlModel.ID; }
                                //write KontrolleAnsprechpartner
                                new Datenbank<KontrolleAnsprechpartnerModel>().Hinzufuegen(controlModel.KontrolleAnsprechpartner, false);

                                dbkontrolleRubrik = new Datenbank<KontrolleRubrikModel>();
                                dbkontrolleKriterium = new Datenbank<KontrolleKriteriumModel>();
                                dbkontrolleKriteriumNoteFile = new Datenbank<KontrolleKriteriumNoteFileModel>();

                                foreach (var r in controlModel.KontrollRubricken)
                                {
                                    r.KontrolleID = controlModel.ID;
                                    dbkontrolleRubrik.Hinzufuegen(r, false);

                                    if (r.KontrollKriterien != null)
                                    {
                                        foreach (var k in r.KontrollKriterien)
                                        {
                                            k.KontrolleRubrikID = r.ID;
                                            dbkontrolleKriterium.Hinzufuegen(k, false);

                                            if (k.KontrolleKriteriumNoteFiles != null && k.KontrolleKriteriumNoteFiles.Count > 0)
                                            {
                                                foreach (var p in k.KontrolleKriteriumNoteFiles)
                                                {
                                                    int KontrollKriteriumID = k.ID;
                                                    p.KontrolleKriteriumID = KontrollKriteriumID;
                                                    dbkontrolleKriteriumNoteFile.Hinzufuegen(p, false);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Signature bytes are written back to the resolved signature path,
                                // replacing an existing file.
                                if (controlModel.UnterschriftQS && controlModel.UnterschriftQSBild != null)
                                {
                                    saveAndLoad.SaveAndReplaceStream(controlModel.UnterschriftQSBild.ToCorrectFilePathSigniture(), new MemoryStream(controlModel.QSBild));
                                }

                                if (controlModel.UnterschriftAV && controlModel.UnterschriftAVBild != null)
                                {
                                    saveAndLoad.SaveAndReplaceStream(controlModel.UnterschriftAVBild.ToCorrectFilePathSigniture(), new MemoryStream(controlModel.AVBild));
                                }

                                // Image keys are resolved again and combined with the personal
                                // folder before the bytes are written.
                                if (controlModel.Images != null)
                                {
                                    foreach (var c in controlModel.Images)
                                    {
                                        saveAndLoad.SaveAndReplaceStream(saveAndLoad.CombineWithPersonalFolder(c.Key.ToCorrectFilePathPicture()), new MemoryStream(c.Value));
                                    }
                                }
                            }
                        }
                    }
                    // The reload message is only sent when at least one backup was restored, with
                    // the shared instance as its sender.
                    if (counter > 0)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(TranslationModule.Trans("LanroRen.Restore", "Restore"), String.Format(TranslationModule.Trans("LanroRen.RestoreMessage", "Wiederherstellen von {0} Kontrollen erfolgreich abgeschlossen"), counter), TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
                        MessagingCenter.Send<KontrolleTransferHelper>(KontrolleTransferHelper.GetInstance(), "Reload");                        
                    }
                    else
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(TranslationModule.Trans("LanroRen.Restore", "Restore"), String.Format(TranslationModule.Trans("LanroRen.RestoreMessageNull", "Es ist kein Backup vorhanden."), counter), TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
                    }
                    saveAndLoad = null;
                    dbKontrolle = null;
                }
            }
            catch (System.Net.Http.HttpRequestException ex) { ExceptionHelper.DisplayErrorMessage("BaustellenkontrolleViewModel\n Netzwerkfehler", ex); }
            catch (Exception ex) { ExceptionHelper.DisplayErrorMessage(TranslationModule.GetInstance().Translate("LanroRen.BaustellenkontrolleRestore", "Baustellenkontrolle.Restore"), ex); }
        }

        /// <summary>
        /// Returns false only when the connection is judged too weak and a main page exists to show
        /// the warning; without a main page it returns true even offline. The warning is queued on
        /// the main thread and not awaited.
        /// </summary>
        public static async Task<bool> CheckConnectivity()
        {
            try
            {
                if (!IsConnectivityOK())
                {
                    if (Xamarin.Forms.Application.Current?.MainPage != null)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Application.Current.MainPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Warning", "Warning"), TranslationModule.Trans("LanroRen.ConnectivityNOK", "Ihre Internetverbindung ist nicht ausreichend um Daten zu übertragen."), TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
                        });
                        return false;
                    }
                }
            }
            catch (Exception ex) { throw ex; }
            return true;
        }

        /// <summary>
        /// Ohne Netzwerkverbindung arbeitet die App offline: keine Aktualisierung, der Benutzer wird informiert.
        /// </summary>
        public static bool CheckForOfflineMode()
        {
            // Looks only at whether a connection exists, not at its bandwidth; when offline the
            // alert is started without awaiting it and true is returned.
            if (CrossConnectivity.Current.IsConnected)
            {
                return false;
            }
            Application.Current?.MainPage?.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.ConnectionError", "Netzwerk nicht verbunden."),
                TranslationModule.GetInstance().Translate("LanroRen.ConnectionErrorDescription", "Bitte stellen sie sicher das eine aktive Internetverbindung besteht und versuchen sie es dann erneut."),
                TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
            return true;
        }

        /// <summary>
        /// True only when a connection exists and the best bandwidth strictly exceeds 400000. The
        /// highest value the plugin reports is used first; below the threshold,
        /// ConnectivityHelper's estimate is tried. Example: reported 100000 and 300000 give 300000,
        /// too low, so an estimate of 500000 would pass. Any exception gives false.
        /// </summary>
        private static Boolean IsConnectivityOK()
        {
            try
            {
                ulong maxBandwith = 0;
                ulong minBandwith = 400000;
                if (!CrossConnectivity.Current.IsConnected)
                {
                    return false;
                }
                //ggf prüfen ob connectivity über plugin tatsächlich möglich ist; Fehler bei Link-Speed-Readout in Android sostreamDest endlos lang.
                if (CrossConnectivity.Current.Bandwidths.Count() != 0)
                {
                    // An empty bandwidth list leaves the maximum at 0, so the estimate below
                    // decides.
                    maxBandwith = CrossConnectivity.Current.Bandwidths.Max();
                }

                if (maxBandwith < minBandwith)
                {
                    var cH = new ConnectivityHelper();
                    maxBandwith = Math.Max(cH.GetEstimatedMaxBandWidth(), maxBandwith);
                }
                return maxBandwith > minBandwith;
            }catch(System.Exception ex) { return false; }
        }

        public static string GetLastUpdateDateInfoString()
        {
            // Takes the last LastUpdate entry in load order.
            AppInfoModel lastAppInfoEntry = new Datenbank<AppInfoModel>().Laden(false).Where(l => l.AppInfoKey == AppInfoModel.AppInfoKeys.LastUpdate).LastOrDefault();

            // The stored value is parsed with DateTime.Parse, which throws on text it cannot read;
            // DateTime.MinValue counts as no update and gives the empty string.
            if (lastAppInfoEntry != null && System.DateTime.Parse(lastAppInfoEntry.AppInfoValue) != DateTime.MinValue)
            {
                return TranslationModule.GetInstance().Translate("LanroRen.Aktualisiert: ", "Aktualisiert: ") + System.DateTime.Parse(lastAppInfoEntry.AppInfoValue).ToLocalTime();
            }
            return "";
        }

        /// <summary>
        /// Decides whether the on-device configuration should be refreshed, comparing the local
        /// Auftraggeber list with the server's through the ipsc left by the last transfer pass. Any
        /// error, local or remote, gives false.
        /// </summary>
        async Task<bool> CheckConfigurationDataRefreshNeed()
        {
            try
            {
                var result = false;

                AppInfoModel configurationUPdateDate = new Datenbank<AppInfoModel>().Laden(false).Where(x => x.AppInfoKey == AppInfoModel.AppInfoKeys.LatestConfigUpdateNoteDate)
                    .LastOrDefault();
                if (configurationUPdateDate != null)
                {
                    // Compares the stored date with today's UTC date; on a match the server is not
                    // asked.
                    if (DateTime.Parse(configurationUPdateDate.AppInfoValue).Date == DateTime.Now.ToUniversalTime().Date)
                    {
                        //es lag heute einfach nichts vor als ein login daher ist davon auszugehen das sich seitdem nicht änderte
                        //diese Annahme ist zwar falsch, da Updates auch ohne Login von auf dem Server entsprechend getriggert
                        //werden können, er spart jedoch stufende erhöhten Datenverkehr
                        return false;
                    }
                }

                //in diesem block erfolgt eine vorsichtige Überprüfung ob ein Update der On-Device-Daten erforderlich ist.
                //der Prozess ist durch die langsame Graphische Abarbeitung auf manchen Geräten KO langsam.
                //um dem vorzubeugen wird erst versucht einen günstigen Datensatz Aufträggeber abzufragen
                // - im Erfolgsfall ist hierdurch bestätigt das eine erreichung des Servers möglich ist
                //     - hier erfolgt abschliessen ein vergleich der Auftraggeber die auch Konfigurationsdaten haben
                // - im Fehlerfall wird  von einem Download ohne Update ausgegangen.
                List<AuftraggeberModel> ClientConfigurationBaseInfo = new Datenbank<AuftraggeberModel>().Laden(true).ToList();
                // No local Auftraggeber at all always means a refresh is needed, with no server
                // request.
                if (ClientConfigurationBaseInfo == null || ClientConfigurationBaseInfo.Count == 0)
                {
                    return true;
                }

                try
                {
                    var httpresult = await this.ipsc.GetAuftraggeberList();

                    if (httpresult != null)
                    {
                        var serverConfigurationBaseInfo = await httpresult.Content.ReadAsAsync<List<AuftraggeberModel>>();
                        if (serverConfigurationBaseInfo != null)
                        {
                            // A different count always means a refresh. With equal counts, a
                            // refresh is needed when a server entry with a configuration date
                            // matches a local entry by ID whose date, compared as UTC dates, is
                            // earlier; a local entry without a date never triggers it. Example:
                            // local client 7 configured one day before the server's date for
                            // client 7 gives true.
                            if (serverConfigurationBaseInfo.Count == ClientConfigurationBaseInfo.Count)
                            {
                                foreach (AuftraggeberModel auftraggeberServer in serverConfigurationBaseInfo)
                                {
                                    if (auftraggeberServer.ConfigurationDate != null)
                                    {
                                        if (ClientConfigurationBaseInfo.Any(agc => agc.ID == auftraggeberServer.ID &&
                                                                                    (agc.ConfigurationDate != null &&
                                                                                     agc.ConfigurationDate.Value.ToUniversalTime().Date < auftraggeberServer.ConfigurationDate.Value.ToUniversalTime().Date)))
                                        {
                                            result = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                result = true;
                            }
                        }
                    }
                }
                catch
                {
                    //Fehlerhandling Unmoglich da kein bestätigter Erfolgszustand vorliegt
                    result = false;
                }
                ClientConfigurationBaseInfo = null;

                return result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Always returns true; its effect is on the passed model. A signature whose file does not
        /// exist has its path cleared and its flag field set to 1, and for AV the signature date is
        /// cleared too.
        /// </summary>
        static bool ValidateRestoredKontrolle(KontrolleModel ksc)
        {
            var result = true;
            if (ksc.UnterschriftAV && !string.IsNullOrEmpty(ksc.UnterschriftAVBild) && DependencyService.Get<IDateiHelfer>().DateiExistiert(ksc.UnterschriftAVBild) == false)
            {
                ksc.UnterschriftAVBild = null;
                ksc.UnterschriftAVDatum = null;
                ksc.UnterschriftAVFlag = 1;
            }
            if (ksc.UnterschriftQS && !string.IsNullOrEmpty(ksc.UnterschriftQSBild) && DependencyService.Get<IDateiHelfer>().DateiExistiert(ksc.UnterschriftQSBild) == false)
            {
                ksc.UnterschriftQSBild = null;
                ksc.UnterschriftQSFlag = 1;
            }

            return result;
        }
    }
}
