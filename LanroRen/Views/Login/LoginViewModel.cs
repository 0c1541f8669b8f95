using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using LanroRen.Helpers;
using LanroRen.Helpers.Providers;
using LanroRen.Models;
using LanroRen.PasswordManager;
using LanroRen.RestServiceConsumer;
using LanroRen.Utilites.Extensions;
using LanroRen.Utilites.Translation;
using LanroRen.ViewModels;
using LanroRen.Views.Baustellenkontrolle;

namespace LanroRen.Views.Login
{
    /// <summary>
    /// Login screen. It validates the input, requests a token, stores the credentials and then
    /// makes BaustellenkontrolleView the root page.
    /// </summary>
    public class LoginViewModel : BasisViewModel
    {
        private string webServiceUrl;
        private string loginUsername;
        private string loginPassword;
        private string debug;
        private string clock;
        private bool processing;

        private ICredentialsService service;

        public ICommand AuthenticateCommand { get; private set; }

        public LoginViewModel()
        {
            service = DependencyService.Get<ICredentialsService>();
            // Prefills the URL and user name from stored credentials. Both stay null if no
            // credentials service is registered.
            webServiceUrl = service?.URL;
            loginUsername = service?.Username;
            AuthenticateCommand = new Command(Authentifizieren);
        }

        public string WebServiceUrl
        {
            get { return webServiceUrl; }
            set
            {
                SetzeEigenschaft(ref webServiceUrl, value);
                // Every input setter also raises IsAuthInformationValid so that bindings depending
                // on it are refreshed.
                OnPropertyChanged(nameof(IsAuthInformationValid));
            }
        }

        public string LoginUsername
        {
            get { return loginUsername; }
            set
            {
                SetzeEigenschaft(ref loginUsername, value);
                OnPropertyChanged(nameof(IsAuthInformationValid));
            }
        }

        public string LoginPassword
        {
            get { return loginPassword; }
            set
            {
                SetzeEigenschaft(ref loginPassword, value);
                OnPropertyChanged(nameof(IsAuthInformationValid));
            }
        }

        public string Debug
        {
            get { return debug; }
            set { SetzeEigenschaft(ref debug, value); }
        }

        public string Clock
        {
            get { return clock; }
            set { SetzeEigenschaft(ref clock, value); }
        }

        public bool Processing
        {
            get { return processing; }
            set
            {
                SetzeEigenschaft(ref processing, value);
                OnPropertyChanged(nameof(IsAuthInformationValid));
            }
        }

        public bool IsAuthInformationValid
        {
            get
            {
                // Rules: not while processing, the user name must not be blank, the password must
                // not be empty (spaces are allowed), and the trimmed URL must be an absolute http
                // or https address. A relative value such as "server/api" fails.
                return !Processing
                    && !string.IsNullOrWhiteSpace(LoginUsername)
                    && !string.IsNullOrEmpty(LoginPassword)
                    && Uri.TryCreate(WebServiceUrl?.Trim(), UriKind.Absolute, out Uri uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
            }
        }

        private async void Authentifizieren(object parameter)
        {
            if (!IsAuthInformationValid)
            {
                return;
            }

            Processing = true;
            var url = WebServiceUrl.Trim();
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            var username = LoginUsername.Trim();
            var translation = TranslationModule.GetInstance();

            HttpResponseMessage antwort = null;
            UserTokenModel token = null;
            try
            {
                var ipsc = new InfoPortalServiceConsumer(username, url);
                antwort = await ipsc.PostUserLogin(new ValidateUserModel() { Username = username, Password = LoginPassword, ClientId = 14 });
                if (antwort.IsSuccessStatusCode)
                {
                    token = await antwort.Content.ReadAsAsync<UserTokenModel>();
                }
            }
            catch (Exception)
            {
                // Any exception is treated like a missing response and leads to the connection
                // message.
                antwort = null;
            }

            if (token == null)
            {
                Processing = false;
                // 401 and 400 mean wrong credentials. Every other failure, including a successful
                // status without a token, shows the connection message. The status code is
                // appended when there is a response.
                if (antwort == null || (antwort.StatusCode != System.Net.HttpStatusCode.Unauthorized && antwort.StatusCode != System.Net.HttpStatusCode.BadRequest))
                {
                    await Application.Current.MainPage.DisplayAlert(translation.Translate("LanroRen.ConnectionError", "Netzwerk nicht verbunden."),
                        translation.Translate("LanroRen.ConnectionErrorDescription", "Bitte stellen sie sicher das eine aktive Internetverbindung besteht und versuchen sie es dann erneut.")
                        + (antwort == null ? "" : Environment.NewLine + (int)antwort.StatusCode + " " + antwort.ReasonPhrase),
                        translation.Translate("LanroRen.OK", "OK"));
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(translation.Translate("LanroRen.Gescheitert", "Fehler"),
                        Utils.SaveFormat(translation.Translate("LanroRen.InputInvalid", "Input invalid:\n\n{0}\n"),
                            translation.Translate("LanroRen.Username", "Benutzername") + " / " + translation.Translate("LanroRen.Password", "Passwort")),
                        translation.Translate("LanroRen.OK", "OK"));
                }
                return;
            }

            // Credentials, URL and token are stored only after a token has been received.
            service.CreateCredentials(username, LoginPassword);
            service.URL = url;
            service.Token = token;
            LanroRen.Views.Settings.Settings.RunFirstTimeInitializazion = true;

            var navigation = Application.Current.MainPage.Navigation;
            // The new page is inserted before the current root and the stack is popped to it. This
            // removes the login page, so back navigation cannot return to it.
            var erste = navigation.NavigationStack[0];
            navigation.InsertPageBefore(new BaustellenkontrolleView(), erste);
            await navigation.PopToRootAsync();
            Processing = false;
        }
    }
}
