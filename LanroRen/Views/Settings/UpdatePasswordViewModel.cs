/*
 * Backs a password update page: the Password property holds the user's input, and two commands act
 * on the topmost page of the main navigation stack. Saving writes non-empty input to a credentials
 * service from the dependency service. It then either broadcasts a refresh message or shows a
 * success alert, and removes the page. Cancel only removes the page. Exceptions raised inside
 * either command's try block are shown in an alert with their message.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;



using QSShared;


using LanroRen.Utilites.Translation;

using LanroRen.PasswordManager;
using LanroRen.ViewModels;
using LanroRen.Utilites;

namespace LanroRen.Views.Settings
{
    public class UpdatePasswordViewModel : BasisViewModel
    {
        
        /// <summary>
        /// Set by the caller; when true, a successful save sends a refresh message instead of
        /// showing a success alert.
        /// </summary>
        private bool refreshAfterPasswordUpdate = false;
        public Command SaveCurrentPasswordCommand { get; private set; }

        public Command CancelCommand { get; private set; }


        private string userInputPw = null;
        public string Password
        {
            get => userInputPw;
            set
            {
                // IsAuthInformationValid is computed from this field and has no setter, so its
                // change is raised here.
                SetzeEigenschaft(ref userInputPw, value, TranslationModule.GetInstance().Translate("LanroRen.Password", "Password"));
                OnPropertyChanged("IsAuthInformationValid"); ;
            }
        }

        
        private PasswordManager.ICredentialsService service = null;


        public UpdatePasswordViewModel(bool refreshAfterPasswordUpdate)
        {
            this.refreshAfterPasswordUpdate = refreshAfterPasswordUpdate;
            SaveCurrentPasswordCommand = new Command(CheckAndSavePassword);
            CancelCommand = new Command(CancelUpdatePassword);
            // Fetched once as the global instance; only the save command uses it.
            service = DependencyService.Get<PasswordManager.ICredentialsService>(DependencyFetchTarget.GlobalInstance);
        }

        private async void CancelUpdatePassword(object obj)
        {
            INavigation navigation = Application.Current.MainPage.Navigation;
            // The closing page is taken as the last navigation stack entry and cast to
            // ContentPage; this runs before the try block.
            ContentPage currentPage = (ContentPage)navigation.NavigationStack[navigation.NavigationStack.Count - 1];
            try
            {
                currentPage.Navigation.RemovePage(currentPage);
            }
            catch (Exception ex)
            {
                await currentPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Gescheitert", "Fehler"), TranslationModule.GetInstance().Translate("LanroRen.PasswordChangeFailed", "Ihr Passwort konnte nicht geändert werden.") + Environment.NewLine + ex.Message, TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
            }
        }

        private async void CheckAndSavePassword(object obj)
        {
            INavigation navigation = Application.Current.MainPage.Navigation;
            ContentPage currentPage = (ContentPage)navigation.NavigationStack[navigation.NavigationStack.Count - 1];
            try
            {
                // Null or empty input skips the save, yet the page is still removed below.
                if (!string.IsNullOrEmpty(userInputPw))
                {
                    service.Password = userInputPw;
                    // The message's sender is a new page instance; subscribers must match that
                    // type and the key "PwUpdated_Refresh_CallBack".
                    if (this.refreshAfterPasswordUpdate)
                        MessagingCenter.Send<UpdatePasswordPage>(new UpdatePasswordPage(refreshAfterPasswordUpdate), "PwUpdated_Refresh_CallBack");
                    else
                        await currentPage.DisplayAlert("", TranslationModule.GetInstance().Translate("LanroRen.PasswordUpdateSucceeded", "Ihr Passwort wurde erfolgreich aktualisiert."), TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));

                }
                currentPage.Navigation.RemovePage(currentPage);
            }
            catch (Exception ex)
            {
                await currentPage.DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Gescheitert", "Fehler"), TranslationModule.GetInstance().Translate("LanroRen.PasswordChangeFailed", "Ihr Passwort konnte nicht geändert werden.") + Environment.NewLine + ex.Message, TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
            }
        }

        /// <summary>
        /// True exactly when the save command would write the password.
        /// </summary>
        public bool IsAuthInformationValid {
            get => !String.IsNullOrEmpty(userInputPw);
        }
    }
}
