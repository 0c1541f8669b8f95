/*
 * Backs a password-change form: three bound properties hold the old password and the new one typed
 * twice, and IsAuthInformationValid reports whether they are filled in and agree. The constructor
 * takes the username and URL from the registered credentials service and builds the web service
 * consumer from them. SaveNewPasswordCommand runs CheckAndSaveNewPassword, which awaits a login
 * check, sends the new and old password with the username, shows a localized alert with the
 * outcome, and on success writes the new password back to the credentials service.
 */
using System;
using Xamarin.Forms;
using LanroRen.ViewModels;
using LanroRen.Utilites.Translation;
using Xamarin.Forms.Internals;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using LanroRen.PasswordManager;
using LanroRen.RestServiceConsumer;
using LanroRen.Models;
using LanroRen.Utilites.Extensions;

namespace LanroRen.Views.Settings {
    public class EditPasswordViewModel : BasisViewModel {

        public Command SaveNewPasswordCommand { get; private set; }
        private string username;
        private string password;
        private string webserviceURL;
        private string userInputPwOld;
        private string userInputPwNew1;
        private string userInputPwNew2;

        private ICredentialsService service;
        private InfoPortalServiceConsumer ipsc;

        public EditPasswordViewModel () 
        {
            SaveNewPasswordCommand = new Command (new Action<object>(CheckAndSaveNewPassword));
            service = DependencyService.Get<ICredentialsService> ();
            username = service.Username;
            password = service.Password;
            webserviceURL = service.URL;
            ipsc = new InfoPortalServiceConsumer (service.Username, service.URL);
        }

        private async void CheckAndSaveNewPassword(object obj) 
        {
            // The alert host is the page on top of the main page's navigation stack, taken before
            // the try block.
            var currPage =  (ContentPage) (Application.Current.MainPage.Navigation.NavigationStack [ Application.Current.MainPage.Navigation.NavigationStack.Count - 1 ]);
            try {
                // Awaited first, so the update request goes out only after this step completes
                // without throwing.
                await Utilites.KontrolleTransferHelper.EnsureLogin(service, ipsc);
                // Only PwNew1 is sent; PwNew2 takes part only in IsAuthInformationValid.
                var response = await ipsc.UpdatePassword(new UpdatePasswordModel(PwNew1, PwOld, username));
                if(response != null ) 
                {
                    // The response body is read as a boolean; a false body and a null response
                    // both lead to the same failure alert.
                    var succeeded = await response.Content.ReadAsAsync<bool>();
                    if (succeeded) {
                        await currPage.DisplayAlert("", TranslationModule.GetInstance().Translate("LanroRen.PasswordChangeSucceeded", "Ihr Passwort wurde erfolgreich geändert."), TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
                        if (service != null) {
                            // The stored password changes only after the server reports success,
                            // so a failed attempt keeps the old credentials.
                            service.Password = PwNew1;
                        }
                    }
                    else {
                        await currPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Gescheitert", "Fehler"), TranslationModule.GetInstance().Translate("LanroRen.PasswordChangeFailed", "Ihr Passwort konnte nicht geändert werden."), TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
                    }
                } 
                else
                {
                    await currPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Gescheitert", "Fehler"), TranslationModule.GetInstance().Translate("LanroRen.PasswordChangeFailed", "Ihr Passwort konnte nicht geändert werden."), TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
                }
                // Reached after either alert, closing the page; when an exception is thrown the
                // page stays open.
                currPage.Navigation.RemovePage (currPage);
            } catch (Exception ex) {
                // The exception message is appended on a new line below the translated failure
                // text.
                await currPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Gescheitert", "Fehler"), TranslationModule.GetInstance().Translate("LanroRen.PasswordChangeFailed", "Ihr Passwort konnte nicht geändert werden.")+Environment.NewLine+ex.Message, TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
            }
            
        }

        public string PwOld {
            get {
                return userInputPwOld;
            }
            set {
                SetzeEigenschaft (ref userInputPwOld, value, TranslationModule.GetInstance ().Translate ("LanroRen.PwOld", "Passwort alt"));
                // Each setter also raises a change for IsAuthInformationValid, since that value
                // depends on all three inputs.
                OnPropertyChanged ("IsAuthInformationValid");
            }
        }

        public string PwNew1 {
            get {
                return userInputPwNew1;
            }
            set {
                SetzeEigenschaft (ref userInputPwNew1, value, TranslationModule.GetInstance ().Translate ("LanroRen.PwNew1", "Passwort neu"));
                OnPropertyChanged ("IsAuthInformationValid");
            }
        }

        public string PwNew2 {
            get {
                return userInputPwNew2;
            }
            set {
                SetzeEigenschaft (ref userInputPwNew2, value, TranslationModule.GetInstance ().Translate ("LanroRen.PwNew2", "Passwort neu"));
                OnPropertyChanged ("IsAuthInformationValid");
            }
        }

        public bool IsAuthInformationValid 
        {
            get {
                // True only if all three are non-empty and both new entries are equal, e.g. "abc"
                // and "abc" gives true, "abc" and "abd" gives false.
                return !String.IsNullOrEmpty (userInputPwOld) && 
                    !String.IsNullOrEmpty(userInputPwNew1) && 
                    !String.IsNullOrEmpty(userInputPwNew2) && 
                    !(userInputPwNew1 != userInputPwNew2);
            }
        }
    }
}
