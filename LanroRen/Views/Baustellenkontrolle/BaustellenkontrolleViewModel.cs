/*
 * Keeps the site inspection list (KontrolleModel) for this page, loaded from the local database
 * and grouped by their transferred flag. It provides commands to create, delete, copy, transfer,
 * refresh and re-initialize inspections. The constructor wires those commands and a set of
 * MessagingCenter subscriptions, and loads the list unless a first-time initialization from the
 * info portal is due. Reload either refreshes one untransferred inspection in place or rebuilds
 * the whole collection through LoadBaustellenkontrollenFromDB. Transfer progress reaches the list
 * either through the KontrolleTransferHelper event attached by RegisterAtEvent or through the
 * polling in UpdateTransferStatusUWP. Both paths depend on the static instance set at the end of
 * the constructor.
 */
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.PasswordManager;
using LanroRen.RestServiceConsumer;
using LanroRen.Utilites;
using LanroRen.Utilites.Extensions;
using LanroRen.Utilites.Translation;
using LanroRen.ViewModels;
using LanroRen.Views.Baustellenkontrolle;
using LanroRen.Views.BaustellenkontrolleDetails;
using LanroRen.Views.Settings;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using LanroRen.Helpers;
using System.Net.Http;

namespace LanroRen.Views.Baustellenkontrolle
{
    /// <summary>
    /// Bindable properties here store their value through SetzeEigenschaft, which is inherited from
    /// BasisViewModel. ConnSpeed is the exception and raises its change notification by hand.
    /// </summary>
    public class BaustellenkontrolleViewModel : BasisViewModel
    {
        private string benutzername;
        private string connectivity;

        private string source;
        private ObservableCollection<LanroRen.Utilites.Extensions.Gruppierung<KontrolleModel>> baustellenkontrollen;
        private Datenbank<KontrolleModel> dbKontrolle;
        /// <summary>
        /// Holds the most recently constructed view model. The static methods RegisterAtEvent and
        /// UpdateTransferStatusUWP reach the list through it, so both need the constructor to have
        /// run to its end first.
        /// </summary>
        private static BaustellenkontrolleViewModel instance;
        /// <summary>
        /// Busy flag shared by DoInitialize and neueBaustellenkontrolleAnlegen, and mirrored from
        /// the "ProcessingChange" messages sent by Initialization.
        /// </summary>
        private bool _processing = false;

        public BaustellenkontrolleViewModel()
        {
            try
            {
                // Refreshing stays true from here until some Reload call dispatches it back to
                // false. On a first start no Reload runs in the constructor, so it remains set
                // until one does.
                Refreshing = true;
                // When the details page changes an inspection's Auftraggeber, group 0 is re-sorted
                // by date so the list order stays consistent.
                MessagingCenter.Subscribe<BaustellenDetailsViewModels>(this, "ReorderAfterChangingAuftraggeber", (BaustellenDetailsViewModels sender) =>
                {
                    SortNew();
                });

                // This one connection object is used by the delete and copy commands and by
                // UpdateTransferStatus.
                dbKontrolle = new Datenbank<KontrolleModel>();

                service = DependencyService.Get<ICredentialsService>();
                // The info portal client is built from the stored credentials.
                // LadeMitarbeiterDaten uses it to fetch the employee record.
                ipsc = new InfoPortalServiceConsumer(service.Username, service.URL);
                AktualisierungsDatum = KontrolleTransferHelper.GetLastUpdateDateInfoString();

                KontrolleAnlegenCommand = new Command(neueBaustellenkontrolleAnlegen);

                // The command parameter is the inspection ID as an int. Only inspections not yet
                // transferred can be deleted; deletion waits for a yes/no answer from the view.
                KontrolleLoeschenCommand = new Command((o) =>
                {

                    if (sucheKontrolle((int)o).Uebertragen == false)
                    {
                        // The old handler is removed before a new one is added, so repeated clicks
                        // do not stack handlers. The handler also removes itself on the first
                        // answer, so each popup is acted on only once.
                        MessagingCenter.Unsubscribe<BaustellenkontrolleView, bool>(this, "CallBack");
                        MessagingCenter.Subscribe<BaustellenkontrolleView, bool>(this, "CallBack", (sender, b) =>
                        {
                            MessagingCenter.Unsubscribe<BaustellenkontrolleView, bool>(this, "CallBack");
                            if (b == true)
                            {
                                // The entry is removed both from memory and from the database by
                                // ID. Reload(null) then rebuilds the list from the database
                                // anyway, so the two end up in the same state.
                                Baustellenkontrollen.Loeschen(sucheKontrolle((int)o));
                                dbKontrolle.Loeschen((int)o);
                                Reload(null);
                                OnPropertyChanged("Baustellenkontrollen");
                            }
                        });
                        // The view shows the confirmation popup on this message and replies
                        // through "CallBack" with true or false.
                        MessagingCenter.Send(this, "ShowPopUp");
                    }
                    else
                        Application.Current.MainPage.DisplayAlert("Kann nicht gelöscht werden!", "Übertragene Kontrollen können nicht gelöscht werden.", "Ok");
                });

                AktualisierenCommand = new Command<object>(DoInitialize);
                SettingsCommand = new Command(() =>
                {
                    Application.Current.MainPage.Navigation.PushAsync(new Settingspage());
                });

                // Copies the inspection whose ID is passed in. isCopyInProgress drops any further
                // clicks while a copy is running.
                KopierenCommand = new Command((o) =>
                {
                    try
                    {
                        if (isCopyInProgress == true)
                            return;

                        isCopyInProgress = true;
                        var originalKontrolle = sucheKontrolle((int)o);
                        var newKontrolle = originalKontrolle.ShallowClone();

                        if (newKontrolle != null)
                        {
                            // The clone is written once here, before its fields are reset, and
                            // again below with HinzufügenOderErsetzen. The contact rows further
                            // down are linked through newKontrolle.ID after this first write.
                            this.dbKontrolle.Hinzufuegen(newKontrolle, false);

                            // This assigns the original's list reference, so when the original has
                            // contacts the loop below edits the entries of that same list.
                            if (originalKontrolle.KontrolleAnsprechpartner != null)
                                newKontrolle.KontrolleAnsprechpartner = originalKontrolle.KontrolleAnsprechpartner;

                            // These resets turn the copy into a fresh draft: not transferred, not
                            // checked, without backup ID, without signatures, dated now and with
                            // status "NEW".
                            newKontrolle.Uebertragen = false;
                            newKontrolle.PageAddress = null;
                            newKontrolle.Geprueft = false;
                            newKontrolle.KontrolleDatum = DateTime.Now;
                            newKontrolle.KontrolleSicherungID = null;
                            newKontrolle.SicherungZeitstempel = null;

                            newKontrolle.UnterschriftAVBild = null;
                            newKontrolle.UnterschriftAVDatum = null;
                            newKontrolle.UnterschriftQSBild = null;

                            newKontrolle.Status = "NEW";

                            dbKontrolle.HinzufügenOderErsetzen(newKontrolle, false);

                            var dbKontrolleansprechParner = new Datenbank<KontrolleAnsprechpartnerModel>();
                            if (newKontrolle.KontrolleAnsprechpartner != null)
                            {
                                // Each contact row is pointed at the copy's ID and stored as a new
                                // row for the copy.
                                foreach (var kontrolleasp in newKontrolle.KontrolleAnsprechpartner)
                                {
                                    kontrolleasp.KontrolleID = newKontrolle.ID;
                                    dbKontrolleansprechParner.Hinzufuegen(kontrolleasp, false);
                                }
                            }

                            // The copy is placed at the head of group 0 in memory, ahead of the
                            // refresh below.
                            Baustellenkontrollen[0].Insert(0, newKontrolle);

                            // With zero or one group the list is rebuilt from the database. With
                            // two groups, for example unsent and sent, only the copy is refreshed
                            // in place through Reload(newKontrolle).
                            if (Baustellenkontrollen.Count <= 1)
                                Reload(null);
                            else
                                Reload(newKontrolle);

                            OnPropertyChanged("Baustellenkontrollen");

                            // On the Windows targets the main window is resized after the list
                            // changes.
                            if (Device.RuntimePlatform.Equals("Windows") || Device.RuntimePlatform.Equals("WinPhone"))
                                DependencyService.Get<IResizeService>().ResizeMainWindow();
                        }
                        // The guard flag is cleared on the success path and in the catch block
                        // alike, so a failed copy does not block later ones.
                        isCopyInProgress = false;
                    }
                    catch (Exception ex)
                    {
                        isCopyInProgress = false;
                        ExceptionHelper.DisplayErrorMessage(ex);
                    }

                });

                // Unlike delete and copy, the parameter here is the KontrolleModel itself, not its
                // ID. It is kept in KontrolleToTransfer while the view shows the transfer
                // confirmation.
                UbertragenCommand = new Command((o) =>
                {
                    KontrolleToTransfer = (KontrolleModel)o;
                    MessagingCenter.Send(this, "TranferConfirmPopUp");
                });

                // Pull-to-refresh handler. The finally block clears Refreshing even when Reload
                // throws.
                RefreshCommand = new Command((o) =>
                {
                    try
                    {
                        Refreshing = true;
                        Reload(null);
                    }
                    finally
                    {
                        Refreshing = false;
                    }

                });

                // This can return the plain login at first. BenutzernameErmitteln later overwrites
                // Benutzername from its continuation if the employee data is still being fetched.
                Benutzername = BenutzernameErmitteln(service);

                // Initialization reports its busy state here; the change is applied on the main
                // thread. When processing ends, Source is emptied, which clears the signal icon
                // file name.
                MessagingCenter.Subscribe<Initialization, bool>(this, "ProcessingChange", (sender, b) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Processing = b;
                        if (!b)
                            Source = "";
                    });
                });
                //
                // We wait for a change in the last update date from the Initialization-Class to Update the ViewModel accordingly
                //
                MessagingCenter.Subscribe<Initialization, string>(this, "AktualisierungsDatumChange", (sender, b) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AktualisierungsDatum = b;
                    });
                });


                // Outside a first start the list is loaded from the local database right away.
                if (Settings.Settings.RunFirstTimeInitializazion == false)
                {
                    Refreshing = true;
                    Reload(null);
                    Refreshing = false;
                }

                //
                //Waiting for changes of PW
                //
                MessagingCenter.Subscribe<UpdatePasswordPage>(this, "PwUpdated_Refresh_CallBack", (UpdatePasswordPage sender) =>
                {
                    DoInitialize(sender);
                });

                //
                // Check if first time innitination was done or database must be filled with data from info portal
                //
                if (Settings.Settings.RunFirstTimeInitializazion == true)
                {
                    // The flag is cleared before the connectivity check. A first start without a
                    // connection therefore does not retry the first-time initialization on the
                    // next construction.
                    Settings.Settings.RunFirstTimeInitializazion = false;

                    if (Processing == false)
                    {
                        // The connectivity check is awaited on the main thread. Initialization
                        // runs only if the check succeeds and nothing is processing.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (await KontrolleTransferHelper.CheckConnectivity())
                                Initialization.Instance.Initialize(true);
                        });
                    }
                }

                // Published last, so RegisterAtEvent finds no instance and attaches nothing until
                // construction has succeeded.
                BaustellenkontrolleViewModel.instance = this;

                // The timer repeats every second for as long as RefreshConnectivityDisplay returns
                // true.
                Device.StartTimer(TimeSpan.FromSeconds(1), RefreshConnectivityDisplay);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        ~BaustellenkontrolleViewModel()
        {
            // With connHelper null, the next timer tick returns false and the one-second timer
            // stops.
            connHelper = null;
        }

        /// <summary>
        /// Attaches the current instance's UpdateTransferStatus to the helper's
        /// TransferStateChanged event. When the platform is "UWP", or no instance exists yet,
        /// nothing is attached.
        /// </summary>
        public static void RegisterAtEvent(KontrolleTransferHelper kontrolleTransferHelper)
        {
            if (BaustellenkontrolleViewModel.instance != null && Xamarin.Forms.Device.RuntimePlatform != "UWP")
            {
                kontrolleTransferHelper.TransferStateChanged += BaustellenkontrolleViewModel.instance.UpdateTransferStatus;
            }
        }

        /// <summary>
        /// Polls the inspection's database row every 200 ms on the main thread. "TRANSFERRED" stops
        /// the polling. "TRANSFER_FAILED" shows a warning percentage once and stops. "IN_TRANSFER"
        /// updates the list entry. Any other status keeps polling.
        /// </summary>
        public static void UpdateTransferStatusUWP(KontrolleModel kontrolle)
        {
            Datenbank<KontrolleModel> db = new Datenbank<KontrolleModel>();

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 0, 0, 200), () =>
                {
                    // prevPersent starts at 0 on every tick. An update is therefore written
                    // whenever the stored percentage is non-zero, and at 0 % the entry is left as
                    // it is.
                    double prevPersent = 00.00;
                    var dbKontrolle = db.Laden(kontrolle.ID);
                    if (dbKontrolle.Status == "TRANSFERRED")
                    {
                        return false;
                    }
                    else if (dbKontrolle.Status == "TRANSFER_FAILED")
                    {
                        // An ID could in principle sit in more than one group, so every group
                        // containing it is scanned and each matching entry is updated.
                        List<Gruppierung<KontrolleModel>> groups = instance.Baustellenkontrollen.Where(x => x.Any(b => b.ID == kontrolle.ID)).ToList();
                        foreach (var group in groups)
                        {
                            foreach (var item in group.Where(b => b.ID == kontrolle.ID))
                            {
                                // The percentage is rounded to whole numbers with Math.Round's
                                // default to-even rule: 42.6 gives "⚠️ 43 %" and 42.5 gives "⚠️ 42
                                // %".
                                item.Uebertragungsstatus = string.Format("⚠️ {0} %", Math.Round(dbKontrolle.TransferStateInPersent, 0));
                                instance.Reload(kontrolle);
                            }
                        }
                        return false;
                    }
                    else if (dbKontrolle.Status == "IN_TRANSFER")
                    {

                        List<Gruppierung<KontrolleModel>> groups = instance.Baustellenkontrollen.Where(x => x.Any(b => b.ID == kontrolle.ID)).ToList();
                        foreach (var group in groups)
                        {
                            foreach (var item in group.Where(b => b.ID == kontrolle.ID))
                            {
                                if (prevPersent != dbKontrolle.TransferStateInPersent)
                                {
                                    item.Uebertragungsstatus = string.Format("🔄 {0} %", Math.Round(dbKontrolle.TransferStateInPersent, 0));
                                    item.Status = dbKontrolle.Status;
                                    // The passed object receives the same label and status, so the
                                    // following Reload(kontrolle) works with current values.
                                    // Reload refreshes a single entry only while that inspection
                                    // is not transferred.
                                    kontrolle.Uebertragungsstatus = item.Uebertragungsstatus;
                                    kontrolle.Status = dbKontrolle.Status;
                                    instance.Reload(kontrolle);
                                    prevPersent = dbKontrolle.TransferStateInPersent;
                                }
                            }
                        }
                    }
                    return true;
                });
            });
        }

        /// <summary>
        /// Event handler for transfer progress. "IN_TRANSFER" gets the progress icon and any other
        /// state gets the warning icon. Each matching list entry is updated, the label and
        /// percentage are stored, and the entry is reloaded. An exception ends the update without
        /// any message.
        /// </summary>
        private async void UpdateTransferStatus(object sender, TransferStateChangedEventArgs e)
        {
            try
            {
                var groups = instance.Baustellenkontrollen.Where(x => x.Any(b => b.ID == e.KontrolleID)).ToList();
                foreach (var group in groups)
                {
                    foreach (var item in group.Where(b => b.ID == e.KontrolleID))
                    {
                        if (e.TransferState == "IN_TRANSFER")
                        {
                            item.Uebertragungsstatus = string.Format("🔄 {0} %", Math.Round(e.TransferStateInPersent, 0));
                        }
                        else
                        {
                            item.Uebertragungsstatus = string.Format("⚠️ {0} %", Math.Round(e.TransferStateInPersent, 0));
                        }

                        // The UPDATE runs on a worker thread. The placeholders are bound in order:
                        // label text, percentage, inspection ID.
                        await Task.Run(() =>
                        {
                            dbKontrolle.Query<KontrolleModel>("UPDATE KontrolleModel SET Uebertragungsstatus=?, TransferStateInPersent=? WHERE ID=?", item.Uebertragungsstatus, e.TransferStateInPersent, e.KontrolleID);
                        });

                        instance.Reload(e.Kontrolle);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The inspection chosen with UbertragenCommand, held while its transfer confirmation is
        /// pending.
        /// </summary>
        public KontrolleModel KontrolleToTransfer { get; set; }

        /// <summary>
        /// Starts from the login name. If a local employee row has that login as its email
        /// (compared case-insensitively with the current culture) and a non-zero ID, the result is
        /// "Vorname Nachname". Otherwise the employee data is fetched, and the continuation sets
        /// Benutzername later.
        /// </summary>
        private string BenutzernameErmitteln(ICredentialsService CredService)
        {
            string _benutzername = CredService.Username;

            try
            {
                MitarbeiterModel mam = new Datenbank<MitarbeiterModel>().Laden(ma => CredService.Username.Equals(ma.Email, StringComparison.CurrentCultureIgnoreCase), false).FirstOrDefault();

                if (mam != null && mam.ID != 0)
                    _benutzername = $"{mam.Vorname} {mam.Nachname}";
                else
                    LadeMitarbeiterDaten(service, () =>
                    {
                        Datenbank<MitarbeiterModel> db = new Datenbank<MitarbeiterModel>();
                        mam = db.Laden(ma => CredService.Username.Equals(ma.Email, StringComparison.CurrentCultureIgnoreCase), false).FirstOrDefault();
                        // After the download, a missing employee gives the translated "Keine
                        // Benutzerdaten" text instead of the login.
                        if (mam != null)
                            _benutzername = $"{mam.Vorname} {mam.Nachname}";
                        else
                            _benutzername = TranslationModule.GetInstance().Translate("LanroRen.Keine Benutzerdaten", "Keine Benutzerdaten");

                        Benutzername = _benutzername;
                    });
            }
            catch (Exception e)
            {
                // A failure while reading user data shows an error and keeps the login as the
                // returned name.
                ExceptionHelper.DisplayErrorMessage(TranslationModule.GetInstance().Translate("LanroRen.BenutzerdatenLesen", "Reading user data"), e);
            }
            return _benutzername;
        }

        /// <summary>
        /// Without a token this returns at once and never calls the continuation, so the name stays
        /// the login. Otherwise the request and the body read are chained through OnCompleted
        /// callbacks. The continuation runs after a stored result or a null response, and not after
        /// an exception.
        /// </summary>
        private void LadeMitarbeiterDaten(ICredentialsService service, System.Action continuiation)
        {
            if (service.Token == null)
                return;

            Task<HttpResponseMessage> result = ipsc.GetMitarbeiter(service.Token.UserID);
            result.GetAwaiter().OnCompleted(() =>
            {
                try
                {
                    // Result is read inside the completion callback, so it does not block here. A
                    // faulted request throws at this point and lands in the catch below.
                    var response = result.Result;
                    MitarbeiterModel ma = null;

                    if (response != null)
                    {
                        // ReadAsAsync deserializes the JSON body into a MitarbeiterModel. A
                        // non-null result is inserted or replaced in the local database.
                        var readtask = response.Content.ReadAsAsync<MitarbeiterModel>();
                        readtask.GetAwaiter().OnCompleted(() =>
                        {
                            try
                            {
                                ma = readtask.Result;

                                if (ma != null)
                                {
                                    Datenbank<MitarbeiterModel> db = new Datenbank<MitarbeiterModel>();
                                    db.HinzufügenOderErsetzen(ma, false);
                                }

                                continuiation();
                            }
                            catch (Exception e)
                            {
                                // Clearing the token makes later calls of this method return at
                                // its first check.
                                service.Token = null;
                                ExceptionHelper.DisplayErrorMessage(new ServerCommunicationException("Fehler beim Laden von Mitarbeiterinformationen", e));
                            }
                        });
                    }
                    else
                    {
                        continuiation();
                    }
                }
                catch (Exception e)
                {
                    service.Token = null;
                    ExceptionHelper.DisplayErrorMessage(new ServerCommunicationException("Fehler beim Laden von Mitarbeiterinformationen", e));
                }

            });

            return;
        }

        /// <summary>
        /// File name of the signal icon shown for the connection. It is emptied when Initialization
        /// stops processing.
        /// </summary>
        public string Source
        {
            get
            {
                return source;
            }
            set
            {
                SetzeEigenschaft(ref source, value);
            }
        }
        /// <summary>
        /// Only a gained connection triggers a check; losing the connection changes nothing here.
        /// The check runs on the thread pool.
        /// </summary>
        public void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.IsConnected)
                Task.Run(SwitchConnectivityDisplay);
        }

        /// <summary>
        /// Same rule as OnConnectivityChanged, applied when the connection type changes.
        /// </summary>
        public void OnConnectivityTypeChanged(object sender, ConnectivityTypeChangedEventArgs e)
        {
            if (e.IsConnected)
                Task.Run(SwitchConnectivityDisplay);
        }

        //
        // checks the connectivity to the server and sets the corresponding signal icon
        //
        public async Task SwitchConnectivityDisplay()
        {
            /*
             *  Beim Setzen der Source-Property muss die Property <RelativeSource Mode=Self> im XAML gesetzt sein, sonst wird der Wert entweder nicht aktualisiert
             *  oder falsch angezeigt
             * */
            if (await CrossConnectivity.Current.IsReachable(this.service.URL, 5000))
            {
                // The branches below run only if the service URL answered within 5000 ms;
                // otherwise the one-beam icon is set. WiFi anywhere in the type list gives the
                // full-beam icon. Without WiFi, the first type decides, and types other than
                // Cellular and WiFi leave Source unchanged.
                var types = CrossConnectivity.Current.ConnectionTypes;
                var bandwidths = CrossConnectivity.Current.Bandwidths;

                if (CrossConnectivity.Current.IsConnected)
                {
                    if (CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi))
                    {
                        // Because WiFi is known to be present, the loop always ends on it. For
                        // example, with [Cellular, WiFi] the icon is set to one beam and then to
                        // full beam.
                        foreach (var connType in types)
                        {
                            switch (connType)
                            {
                                case ConnectionType.WiFi:
                                    Source = "signal_full_beam_24x24.png";
                                    return;
                                default:
                                    Source = "signal_1_beam_24x24.png";
                                    break;
                            }
                        }
                    }
                    else
                    {
                        var connType = CrossConnectivity.Current.ConnectionTypes.FirstOrDefault();

                        switch (connType)
                        {
                            case ConnectionType.Cellular:
                                Source = "signal_1_beam_24x24.png";
                                break;
                            case ConnectionType.WiFi:
                                Source = "signal_full_beam_24x24.png";
                                break;
                        }


                    }
                }
                else
                {
                    Source = "signal_1_beam_24x24.png";
                }
            }
            else
            {
                Source = "signal_1_beam_24x24.png";
            }
        }

        /// <summary>
        /// Returns the inspection with the given ID by scanning every group, or null if none
        /// matches. If the ID appeared in several groups, the match from the last group would win.
        /// </summary>
        private KontrolleModel sucheKontrolle(int iD)
        {
            KontrolleModel kontrolle = null;
            lock (Baustellenkontrollen)
            {
                foreach (var gruppierung in Baustellenkontrollen)
                {
                    var e = gruppierung.Where(x => x.ID == iD);
                    if (e.Count() != 0)
                        kontrolle = e.First();
                }
            }
            return kontrolle;
        }

        public ObservableCollection<LanroRen.Utilites.Extensions.Gruppierung<KontrolleModel>> Baustellenkontrollen
        {
            get
            {
                return baustellenkontrollen;
            }
            set
            {
                SetzeEigenschaft(ref baustellenkontrollen, value);
            }
        }

        /// <summary>
        /// Re-sorts only group 0, newest KontrolleDatum first, and only when that group holds
        /// untransferred inspections. The group is cleared and refilled rather than replaced, so
        /// the same group object stays bound.
        /// </summary>
        public void SortNew()
        {
            lock (Baustellenkontrollen)
            {
                if (Baustellenkontrollen[0].Uebertragen == false)
                {
                    var sorted = Baustellenkontrollen[0].OrderByDescending(x => x.KontrolleDatum).ToList<KontrolleModel>();
                    Baustellenkontrollen[0].Clear();
                    foreach (var entry in sorted)
                        Baustellenkontrollen[0].Add(entry);
                }
            }
        }

        public string AktualisierungsDatum
        {
            get
            {
                return aktualisierungsDatum;
            }
            set
            {
                SetzeEigenschaft(ref aktualisierungsDatum, value);
            }
        }

        public string Benutzername
        {
            get
            {
                return benutzername;
            }
            set
            {
                SetzeEigenschaft(ref benutzername, value);
            }
        }

        public string Connectivity
        {
            get
            {
                return connectivity;
            }
            set
            {
                SetzeEigenschaft(ref connectivity, value);
            }
        }

        public bool Processing
        {
            get
            {
                return _processing;
            }
            set
            {
                SetzeEigenschaft(ref _processing, value);
            }
        }

        bool isCopyInProgress = false;
        bool isAddInProgress = false;

        /// <summary>
        /// Creating is refused while an add is running or the list is refreshing, and it requires
        /// IsNewAvailable. When the requirement fails, the user is asked to update the application
        /// first.
        /// </summary>
        private async void neueBaustellenkontrolleAnlegen()
        {
            if (isAddInProgress == true || Refreshing == true)
                return;

            isAddInProgress = true;
            if (IsNewAvailable() == true)
            {
                Processing = true;
                // The view reacts to "ChangeButton", and the 1 ms delay yields so the UI can show
                // the busy state before the page is built.
                MessagingCenter.Send(this, "ChangeButton");
                await Task.Delay(1);

                var baustellenDetailsView = new BaustellenDetailsView();
                // PushAsync completes once the page is shown. The details view model's Kontrolle
                // is therefore added and sorted into the list while the details page is still
                // open.
                await this.Navigation.PushAsync(baustellenDetailsView);
                if (baustellenDetailsView.BindingContext is BaustellenDetailsViewModels)
                {
                    Baustellenkontrollen.Hinzufuegen(((BaustellenDetailsViewModels)baustellenDetailsView.BindingContext).Kontrolle);
                    SortNew();
                }

                Processing = false;
            }
            else
                await Application.Current.MainPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.KontrolleAnlegenTitel", "Kontrolle anlegen"), TranslationModule.GetInstance().Translate("LanroRen.AktualisierungNotwendig", "Sie müssen die Anwendung zuerst aktualisieren."), "OK");

            isAddInProgress = false;
        }

        /// <summary>
        /// New inspections need at least one Auftraggeber in the local database and a stored
        /// LastUpdate app-info entry.
        /// </summary>
        private bool IsNewAvailable()
        {
            var last = new Datenbank<AppInfoModel>().Laden(a => a.AppInfoKey == AppInfoModel.AppInfoKeys.LastUpdate, false).LastOrDefault();
            return new Datenbank<AuftraggeberModel>().Irgendein(false) == true && last != null && last != null;
        }


        public Command KontrolleAnlegenCommand { get; private set; }

        public Command KontrolleLoeschenCommand { get; private set; }

        public ICommand AktualisierenCommand { get; private set; }

        public ICommand SettingsCommand { get; private set; }

        public ICommand SichernCommand { get; private set; }

        public Command KopierenCommand { get; private set; }

        public Command RefreshCommand { get; private set; }

        public Command UbertragenCommand { get; private set; }

        public INavigation Navigation { get; set; }

        /// <summary>
        /// Filled from the database on every full Reload.
        /// </summary>
        private IEnumerable<AuftraggeberModel> _auftraggeberListe { get; set; }

        private ICredentialsService service;

        private string aktualisierungsDatum = string.Empty;

        private InfoPortalServiceConsumer ipsc;

        /// <summary>
        /// Last bandwidth estimate read from connHelper, copied into ConnSpeed.
        /// </summary>
        private ulong connValue;

        private bool _refreshing;

        /// <summary>
        /// Source of the bandwidth estimate. The finalizer sets it to null, which stops the
        /// one-second timer.
        /// </summary>
        LanroRen.Helpers.Connectivity.ConnectivityHelper connHelper = new LanroRen.Helpers.Connectivity.ConnectivityHelper();

        public bool Refreshing
        {
            get { return _refreshing; }
            set
            {
                SetzeEigenschaft(ref _refreshing, value);
            }
        }

        /// <summary>
        /// Full re-initialization, skipped while Processing is set. It runs only if the
        /// compatibility check passes, the app is not in offline mode and the connection check
        /// succeeds. User data is then cleared, the now-emptied list is reloaded, and a new
        /// initialization is started. Processing is reset on every path.
        /// </summary>
        public async void DoInitialize(object sender)
        {
            if (Processing == true)
                return;

            Processing = true;
            // The short delay lets the UI show the busy state before the service check starts.
            await Task.Delay(10);
            if (await Compatibility.CheckWithService() == false)
            {
                Processing = false;
                return;
            }

            try
            {
                if (KontrolleTransferHelper.CheckForOfflineMode() == false)
                {
                    if (await KontrolleTransferHelper.CheckConnectivity())
                    {
                        Initialization.Instance.ClearUserData(false);
                        this.Reload(null);
                        await Task.Delay(1);
                        Initialization.Instance.Initialize(false);
                    }
                }
            }
            catch (Exception ex) { ExceptionHelper.DisplayErrorMessage(ex); }

            Processing = false;
        }

        /// <summary>
        /// Refreshes in place when given an untransferred KontrolleModel. Any other argument,
        /// including null, another type or a transferred inspection, rebuilds the whole collection
        /// from the database. Both paths clear Refreshing on the main thread at the end.
        /// </summary>
        public void Reload(object sender)
        {

            if (sender != null && sender is KontrolleModel && ((KontrolleModel)sender).Uebertragen == false)
            {
                
                KontrolleModel kontrolle = (KontrolleModel)sender;
                KontrolleTransferHelper.LadeKontrollKriterien(kontrolle, true);

                // The change notification is raised before the element is reloaded in its group.
                OnPropertyChanged("Baustellenkontrollen");

                lock (Baustellenkontrollen)
                {
                    foreach (var gruppierung in Baustellenkontrollen)
                    {
                        lock (gruppierung)
                        {
                            // Every group holding this object reloads the element, so the bound
                            // list shows the updated criteria.
                            if (gruppierung.Contains(kontrolle))
                            {
                                gruppierung.ReloadElement(kontrolle);
                            }
                        }
                    }
                }
            }

            else
            {

                var datenbank = new Datenbank<AuftraggeberModel>();
                // The Auftraggeber list is reloaded on every full rebuild.
                _auftraggeberListe = datenbank.Laden(false);

                // The collection is replaced by a new object, so anything holding the old
                // collection or locking on it now works with a different object.
                Baustellenkontrollen = LoadBaustellenkontrollenFromDB();

                lock (Baustellenkontrollen)
                {
                    foreach (var gruppierung in Baustellenkontrollen)
                    {
                        lock (gruppierung)
                        {
                            foreach (var kontrolle in gruppierung)
                            {
                                // LoadBaustellenkontrollenFromDB fills KontrollRubricken only for
                                // untransferred inspections, so criteria are loaded only where
                                // rubrics exist.
                                if (kontrolle.Uebertragen == false && kontrolle.KontrollRubricken != null)
                                {
                                    KontrolleTransferHelper.LadeKontrollKriterien(kontrolle, true);
                                }

                            }
                        }
                    }
                }
                OnPropertyChanged("Baustellenkontrollen");
                // Unlike the copy command, this resize runs only on "Windows" and not on
                // "WinPhone".
                if (Device.RuntimePlatform.Equals("Windows"))
                    DependencyService.Get<IResizeService>().ResizeMainWindow();
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                Refreshing = false;
            });
        }

        /// <summary>
        /// Untransferred inspections with AuftraggeberID 0 first receive the first employee row's
        /// non-zero AuftraggeberID, or keep 0 when there is none. Then every inspection whose
        /// Auftraggeber exists is loaded newest first, with its related rows, and grouped by
        /// Uebertragen. Any error in loading leaves an empty collection.
        /// </summary>
        private ObservableCollection<LanroRen.Utilites.Extensions.Gruppierung<KontrolleModel>> LoadBaustellenkontrollenFromDB()
        {

            //
            // Alle Kontrollen holen, die keinen Auftraggeber haben. dies sollten alle aus vorhergehenden Versionen sein. 
            // Auftraggeber können damals nicht angelegt werden. Demzufolge bekommen Sie einen Auftraggeber im nächsten
            // Schritt zugewiesen. 
            //
            var rechnungsFreieKontrollen = new Datenbank<KontrolleModel>().Laden(km => km.Uebertragen == false
                                                                                     && km.AuftraggeberID == 0, false);

            if (rechnungsFreieKontrollen != null && rechnungsFreieKontrollen.ToList().Count > 0)
            {
                Datenbank<KontrolleModel> datenbank = new Datenbank<KontrolleModel>();
                // The first employee row found supplies the Auftraggeber for all such inspections
                // alike.
                MitarbeiterModel ma = new Datenbank<MitarbeiterModel>().Laden(false).FirstOrDefault();
                int auftraggeberID = 0;
                if (ma != null)
                {
                    if (ma.AuftraggeberID.HasValue && ma.AuftraggeberID.Value != 0)
                        auftraggeberID = ma.AuftraggeberID.Value;
                }
                foreach (var item in rechnungsFreieKontrollen)
                {
                    item.AuftraggeberID = auftraggeberID;
                    datenbank.HinzufügenOderErsetzen(item, false);
                }
            }
            ObservableCollection<Gruppierung<KontrolleModel>> tbsKontrollen = new ObservableCollection<Gruppierung<KontrolleModel>>();

            try
            {
                // The IN subquery drops inspections whose AuftraggeberID matches no
                // AuftraggeberModel row. This includes those still at 0 after the step above,
                // unless an Auftraggeber with ID 0 exists.
                var kontrollen = new Datenbank<KontrolleModel>().Query<KontrolleModel>("SELECT * FROM KontrolleModel AS km WHERE km.AuftraggeberID IN (SELECT ID FROM AuftraggeberModel) ORDER BY km.KontrolleDatum DESC;");
                
                if (kontrollen != null && kontrollen.Count > 0)
                {
                    var contextConnection = new Datenbank<KontrolleModel>();
                    if (contextConnection != null)
                    {
                        foreach (var kontrolle in kontrollen)
                        {
                            // Firma, BaustellenArt, Auftraggeber and contacts are looked up per
                            // inspection, and rubrics only for untransferred ones. Each lookup is
                            // a separate query per row.
                            kontrolle.Firma = contextConnection.Query<FirmaModel>("SELECT * FROM FirmaModel WHERE ID=?", kontrolle.FirmaID).FirstOrDefault();
                            kontrolle.BaustellenArt = contextConnection.Query<BaustellenArtModel>("SELECT * FROM BaustellenArtModel WHERE ID=?", kontrolle.BaustellenArtID).FirstOrDefault();
                            kontrolle.Auftraggeber = contextConnection.Query<AuftraggeberModel>("SELECT * FROM AuftraggeberModel WHERE ID=?", kontrolle.AuftraggeberID).FirstOrDefault();
                            kontrolle.KontrolleAnsprechpartner = contextConnection.Query<KontrolleAnsprechpartnerModel>("SELECT * FROM KontrolleAnsprechpartnerModel WHERE KontrolleID=?", kontrolle.ID);
                            if (kontrolle.Uebertragen == false)
                                kontrolle.KontrollRubricken = contextConnection.Query<KontrolleRubrikModel>("SELECT * FROM KontrolleRubrikModel WHERE KontrolleID=?", kontrolle.ID);
                        }

                        // GroupBy keeps the date order inside each group and lists the groups by
                        // first appearance. The grouped result then goes through
                        // ZuListGruppierung(true) to become the bound collection.
                        tbsKontrollen = kontrollen.GroupBy((km) => km.Uebertragen).ToList().ZuListGruppierung(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.DisplayErrorMessage(ex);
            }

            return tbsKontrollen;
        }

        #region Methoden

        /// <summary>
        /// One-second timer callback. It stores the current bandwidth estimate and announces
        /// ConnSpeed, and it returns false to stop the timer once connHelper is null.
        /// </summary>
        private bool RefreshConnectivityDisplay()
        {
            if (this.connHelper == null)
                return false;
            this.connValue = this.connHelper.GetEstimatedMaxBandWidth();
            this.ConnSpeed = this.connValue;
            OnPropertyChanged("ConnSpeed");
            return true;
        }

        #endregion Methoden

        /// <summary>
        /// Plain auto-property; its change notification is raised only from
        /// RefreshConnectivityDisplay.
        /// </summary>
        public ulong ConnSpeed { get; set; }

    }

}
