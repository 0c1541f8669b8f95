/*
 * A settings screen view model. The constructor reads the credentials, server URL, language list,
 * inspection-deletion interval, stored app version and photo settings into fields, which are
 * exposed as bindable properties through SetzeEigenschaft. Speichern writes those values back to
 * the credentials service, Settings and Application.Current.Properties. Backup and restore go
 * through KontrolleTransferHelper with an InfoPortalServiceConsumer, and the DoingBackup flag is
 * raised while each runs. Speichern and Reinitialize both end by replacing the navigation stack
 * with a single new root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Newtonsoft.Json;

using QSShared;
using LanroRen.PasswordManager;
using LanroRen.Views;
using LanroRen.Models;
using LanroRen.Data;
using LanroRen.Views.Login;
using LanroRen.Views.Baustellenkontrolle;
using LanroRen.RestServiceConsumer;
using LanroRen.Helpers;
using LanroRen.Utilites;
using LanroRen.Utilites.Translation;


namespace LanroRen.Views.Settings
{
	public class SettingsViewModel : ViewModels.BasisViewModel
	{
		string passwd;
		string username;
		string webserviceURL;
		ICredentialsService service;
        InfoPortalServiceConsumer ipsc;
		double value;
		double valueAufloesung;
		/// <summary>
		/// Starts true; the constructor sets it to false when credentials exist and at least one
		/// KontrolleModel has Uebertragen false.
		/// </summary>
		bool canChangeUser = true;

		List<string> _sprachenNames;
		/// <summary>
		/// Built once from sprachenModels and then cached, so its entries share the models' order
		/// and names; Speichern maps the chosen name back to a LanguageModel by Name.
		/// </summary>
		protected List<string> sprachenNames

		{
			get
			{
				if (_sprachenNames == null) {
					_sprachenNames = sprachenModels.Select (s => s.Name).ToList ();
				}
				return _sprachenNames;
			}
		}

		List<LanguageModel> _sprachenModels;
		/// <summary>
		/// Loaded from the local Datenbank on first access and cached for the life of this
		/// instance, so later changes to the language table are not picked up here.
		/// </summary>
		protected List<LanguageModel> sprachenModels
		{
			get
			{
				if (_sprachenModels == null) {
					var d = new Datenbank<LanguageModel> ();
					_sprachenModels = d.Laden(false).ToList ();
				}
				return _sprachenModels;
			}
		}
	

		List<string> sprachen;
		string ausgewaehlteSprache;
		uint deleteInspectionsInterval;
		/// <summary>
		/// Fallback version, replaced in the constructor by the last stored AppVersion record if
		/// one exists; DoBackup passes this field, not the Version property.
		/// </summary>
		public string sVersion = "5.0.3";

		public Command SpeichernCommand { get; private set; }
		public Command SichernCommand { get; private set; }
		public Command ReinitializeCommand { get; private set; }
        public Command WiederherstellenCommand { get; private set; }
		public Command EditPasswordCommand { get; private set; }

		bool doingBackup;
		bool _processing;

		public double ValueQualitaet {
			get {
				return value;
			}
			set {
				SetzeEigenschaft (ref this.value, value);
			}
		}

		public double ValueAufloesung
		{
			get {
				return valueAufloesung;
			}
			set {
				SetzeEigenschaft (ref valueAufloesung, value);
			}
		}

		public bool CanChangeUser
		{
			get
			{
				return canChangeUser;
			}
			set
			{
				SetzeEigenschaft (ref canChangeUser, value, TranslationModule.GetInstance().Translate("LanroRen.CanChangeUser", "CanChangeUser"));
			}
		}
        public SettingsViewModel()
		{
			service = DependencyService.Get<ICredentialsService>();
			SpeichernCommand = new Command(Speichern);
			SichernCommand = new Command (DoBackup);
			ReinitializeCommand = new Command (Reinitialize);
			WiederherstellenCommand = new Command (DoRestore);
			EditPasswordCommand = new Command (() => {
				Application.Current.MainPage.Navigation.PushAsync(new EditPasswordPage());
			});

			// Values are copied into local fields, so edits stay in the view model until Speichern
			// writes them back to the service.
			passwd = service.Password;
			username = service.Username;
			webserviceURL = service.URL;
			// Sprachen is given the same list instance that sprachenNames caches.
			Sprachen = sprachenNames;
			deleteInspectionsInterval = Settings.DeleteInspectionsInterval;

			var d = new Datenbank<AppInfoModel> ();
			// LastOrDefault takes the final matching record in the order Laden returns; with no
			// match sVersion keeps its default.
			var version = d.Laden (a => a.AppInfoKey == AppInfoModel.AppInfoKeys.AppVersion, false).LastOrDefault();
			if (version != null && version != null) {
				sVersion = version.AppInfoValue;
			}

			// If no model has the stored DefaultLanguageID, language is null and
			// AusgewaehlteSprache becomes null.
			var language = sprachenModels.FirstOrDefault (sm => sm.LanguageID == Settings.DefaultLanguageID);

			var selectedLang = language?.Name;

			AusgewaehlteSprache = selectedLang;

			if (service.HasCredentials()) {
                var dbKontrolle = new Datenbank<KontrolleModel>();
                if (dbKontrolle.Irgendein(km => km.Uebertragen == false, false))
                {
                    CanChangeUser = false;
                }
            }

			// Built once from the credentials present at construction; Speichern does not rebuild
			// it after the username or URL changes.
			ipsc = new InfoPortalServiceConsumer(service.Username, service.URL);

			RestoreSettings();
		}

		/// <summary>
		/// Loads the photo quality and size from Application.Current.Properties; on first use it
		/// stores the defaults 70 and 100 so those keys exist afterwards. The key spellings must
		/// match the ones Speichern writes.
		/// </summary>
		void RestoreSettings()
		{
			if (Application.Current.Properties.ContainsKey("compressionQuallity")) {
				var result = Convert.ToDouble (Application.Current.Properties ["compressionQuallity"]);
				ValueQualitaet = result;
			} else {
				var p = 70.0;
				Application.Current.Properties ["compressionQuallity"] = p;
				ValueQualitaet = p;
			}

			if (Application.Current.Properties.ContainsKey("photoSize")) {
				var result = Convert.ToDouble (Application.Current.Properties ["photoSize"]);
				ValueAufloesung = result;
			} else {
				var p = 100.0;
				Application.Current.Properties ["photoSize"] = p;
				ValueAufloesung = p;
			}
		}

		/// <summary>
		/// DoingBackup stays true for the whole restore, and the finally block clears it even when
		/// the restore throws and an error is shown.
		/// </summary>
		async void DoRestore(object obj)
		{
			try
			{
                DoingBackup = true;
                await KontrolleTransferHelper.DoRestore (ipsc);
			}
			catch(Exception ex)
			{
                ExceptionHelper.DisplayErrorMessage (ex);
			}
			finally
			{
                DoingBackup = false;
            }
		}

		public List<string> Sprachen
		{ 
			get
			{
				return sprachen;
			}
			set
			{
				SetzeEigenschaft(ref sprachen, value);
			}
		}

		public string Passwd
		{
			get
			{
				return passwd;
			}
			set
			{
				SetzeEigenschaft(ref passwd, value);
			}
		}

		public string Username
		{
			get
			{
				return username;
			}
			set
			{
				SetzeEigenschaft(ref username, value);
			}
		}

		public string WebserviceURL
		{
			get
			{
				return webserviceURL;
			}
			set
			{
				SetzeEigenschaft(ref webserviceURL, value);
			}
		}

		public string AusgewaehlteSprache
		{
			get
			{
				return ausgewaehlteSprache;
			}
			set
			{
				SetzeEigenschaft(ref ausgewaehlteSprache, value);
			}
		}

		public uint DeleteInspectionsInterval
		{
			get
			{
				return deleteInspectionsInterval;
			}
			set
			{
				SetzeEigenschaft (ref deleteInspectionsInterval, value);
			}
		}

        public bool DoingBackup
		{
			get
			{
                return doingBackup;
			}
			set
			{
                SetzeEigenschaft (ref doingBackup, value);
            }
		}

		/// <summary>
		/// Prefers the platform IVersionInfo display string and returns sVersion only when no
		/// implementation is registered; the setter discards its value.
		/// </summary>
		public string Version
		{
			get
			{
				var versionService = DependencyService.Get<IVersionInfo>();
				if(versionService != null)
				{
					return versionService.GetVersionDisplay();
				}
				return sVersion;
			}
			private set
			{
			}
		}

		/// <summary>
		/// Being async void, callers cannot await it; exceptions are caught and shown here, and the
		/// finally block always rebuilds navigation.
		/// </summary>
		public async void Speichern()
		{
			try
			{
				Application.Current.Properties["photoSize"] = ValueAufloesung;
				Application.Current.Properties["compressionQuallity"] = ValueQualitaet;

				// New credentials are created only when the username changed; otherwise only the
				// URL and password are updated on the existing service.
				if (username != service.Username) {
					service.CreateCredentials(username, passwd);
				}
				service.URL = webserviceURL;
				service.Password = passwd;
				Settings.DeleteInspectionsInterval = deleteInspectionsInterval;

				// Maps the selected display name back to its LanguageID; the result is null when
				// nothing matches, and then all language handling is skipped.
				var lang = sprachenModels.FirstOrDefault(sm => sm.Name == AusgewaehlteSprache)?.LanguageID;


				if (lang !=  null)
                {
                    // On iOS the selected language's code is passed first in the preference order;
                    // for example, ID 2 gives en, de, cs, and any ID other than 1, 2 or 3 gives de
                    // first.
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        if (lang.HasValue) {
                            switch (lang.Value)
                            {
                                case 1:
                                    DependencyService.Get<ILanguage>().Change(new string[] { "de", "en", "cs" });
                                    break;
                                case 2:
                                    DependencyService.Get<ILanguage>().Change(new string[] { "en", "de", "cs" });
                                    break;
                                case 3:
                                    DependencyService.Get<ILanguage>().Change(new string[] { "cs", "en", "de" });
                                    break;
                                default:
                                    DependencyService.Get<ILanguage>().Change(new string[] { "de", "en", "cs" });
                                    break;
                            }
                        }
                        else
                        {
                            DependencyService.Get<ILanguage>().Change(new string[] { "de", "en", "cs" });
                        }
                    }

                    // Only a real change persists the new ID, resets the translation module and
                    // clears the token; the alert is awaited before the finally block navigates
                    // away.
                    if (lang.Value != Settings.DefaultLanguageID)
                    {
                        Settings.DefaultLanguageID = lang.Value;
                        TranslationModule.ResetTranslationModule();
						service.Token = null;

						await Application.Current.MainPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Info", "Info"), TranslationModule.GetInstance().Translate("LanroRen.InfoLangChange", "Bitte führen Sie eine Aktualisierung der Anwendung durch, um den Sprachwechsel abzuschließen."), TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
                    }
                }
			}
			catch(Exception ex)
            {
				ExceptionHelper.DisplayErrorMessage (ex, TranslationModule.GetInstance().Translate("LanroRen.SettingsSaveFailed", "Das Speichern der Einstellungen ist gescheitert. Meldung: {0}. \n\n Details: \n {1}"));
			}
			finally
			{
				// Runs after success or failure. The new page is inserted before the current root
				// and everything above it is popped. For example, a stack [A, Settings] becomes
				// [next, A, Settings] and then [next].
				ContentPage nextPage;
				if (service.HasCredentials ()) {
					nextPage = new BaustellenkontrolleView ();
				} else {
					nextPage = new LoginView ();
				}

				var first = Application.Current.MainPage.Navigation.NavigationStack [0];

				Application.Current.MainPage.Navigation.InsertPageBefore(nextPage, first);

				Application.Current.MainPage.Navigation.PopToRootAsync();
			}
		}

		/// <summary>
		/// On success it sends a "Reload" message from Initialization.Instance. The busy flag is
		/// cleared in finally whatever the outcome.
		/// </summary>
		public async void DoBackup()
		{
			try
			{
                DoingBackup = true;
				var result = await KontrolleTransferHelper.DoBackup(sVersion, ipsc, false);
				MessagingCenter.Send(Utilites.Initialization.Instance, "Reload");
			}
			catch(Exception ex)
			{
				// The alert is not awaited, so DoingBackup is reset while the message may still be
				// on screen.
				Application.Current.MainPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Error!", "Fatal Error"), ex.Message + "\n" + ex.StackTrace, TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
			}
			finally
			{
                DoingBackup = false;
            }
		}

		/// <summary>
		/// Appends the names of language records with an ID above zero to the list held by
		/// Sprachen, changing that list in place instead of assigning a new one.
		/// </summary>
		void sprache()
		{
			var d = new Datenbank<LanguageModel> ();

			foreach (var sprache in d.Laden(l => l.ID > 0, false).ToList())
			{
				Sprachen.Add(sprache.Name);
			}
		}

		/// <summary>
		/// Refuses with a notice while any open inspections exist; otherwise it asks for
		/// confirmation. The parameter must be a ContentPage whose Navigation holds the current
		/// stack.
		/// </summary>
		public async void Reinitialize(object parameter)
		{
			var wasStarted = KontrolleTransferHelper.GetOffeneKontrollen();

			if(wasStarted.Count() > 0)
			{
				await Application.Current.MainPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.AllesLoeschen", "Alles Löschen?"), TranslationModule.GetInstance().Translate("LanroRen.OffeneKontrollenVorhanden", "Es sind noch nicht übertragene Kontrollen vorhanden. Neu Initialisieren nicht möglich."), "OK");
			}
			else
			{
				if(await Application.Current.MainPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.AllesLoeschen", "Alles Löschen?"), TranslationModule.GetInstance().Translate("LanroRen.MoechtenSieAllesLoeschen", "Möchten Sie wirklich alle Daten Löschen? Daten welche noch nicht an den Server übertragen wurden gehen verloren!"), TranslationModule.GetInstance().Translate("LanroRen.Yes", "Ja"), TranslationModule.GetInstance().Translate("LanroRen.No", "Nein")))
				{
					Processing = true;
					// The flag is set before the data is cleared, so it is already stored if
					// clearing fails partway.
					Settings.RunFirstTimeInitializazion = true;

                    // ClearUserData runs on a worker thread to keep the UI responsive; the page
                    // changes are marshalled back to the main thread because navigation must
                    // happen there.
                    await Task.Run(() =>
					{	
						LanroRen.Utilites.Initialization.Instance.ClearUserData(true);
						Device.BeginInvokeOnMainThread(() =>
						{
							var nextPage = parameter as ContentPage;

							Page first = nextPage.Navigation.NavigationStack[0];

							LoginView loginView = new LoginView();
							nextPage.Navigation.InsertPageBefore(loginView, first);
							nextPage.Navigation.PopToRootAsync();

							// PopToRootAsync is not awaited, so Processing turns false as soon as
							// the pop starts, not when it finishes.
							Processing = false;
						});
					});
				}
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
				SetzeEigenschaft (ref _processing, value);
			}
		}
	}
}
