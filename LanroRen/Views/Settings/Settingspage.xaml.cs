/*
 * Code-behind for a settings page with a mail backup, a link to a local backup view, and a hidden
 * developer section. The constructor hides cells that should not show at first. The mail backup
 * loads the stored records twice off the UI thread, then passes both lists to the platform email
 * service on the main thread. Tapping the version cell often enough moves the hidden cells into a
 * new section.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.Utilites.EmailService.Interfaces;
using LanroRen.Utilites.Translation;
using LanroRen.Views.LocalBackup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanroRen.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settingspage : ContentPage
    {
        /// <summary>
        /// Taps on the version cell; it goes back to zero five seconds after the first tap unless
        /// seven taps were reached.
        /// </summary>
        int tapCount = 0;

        public Settingspage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform.Equals("Windows") || Device.RuntimePlatform != "UWP")
            {
                //Entfernt den "Kontrolle sichern" Button auf nicht umsetzbaren Betriebssystemen
                tabKontrolleSichern.Remove(this.FindByName<ViewCell>("kontrolleSichernLabel")); 
            }

            //Blendet die E-Mail Zellen zu Beginn aus
            tabKontrolleSichern.Remove(email1);
            tabKontrolleSichern.Remove(email2);
        }

        /// <summary>
        /// The view model's DoingBackup flag is cleared once the background task has queued the
        /// email step, which may be before the email is created.
        /// </summary>
        async void Button_Clicked(object sender, EventArgs e)
        {
            ((SettingsViewModel)BindingContext).DoingBackup = true;

            await Task.Run(() =>
            {
                var kontrollen = new Datenbank<KontrolleModel>().Laden().ToList();
                JsonConvert.SerializeObject(kontrollen);
       
                // Loads the same records again with the flag set to true; both lists go to the
                // email service.
                var kontrollenExtended = new Datenbank<KontrolleModel>().Laden(true).ToList();
                JsonConvert.SerializeObject(kontrollenExtended, Formatting.Indented);

                // The email service is resolved and called on the UI thread, not on the background
                // task.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var emailService = DependencyService.Get<IEmailService>();

                    var emails = new System.Collections.Generic.List<String>();
                    emails.Add("developer1@devteam.example");
                    emails.Add("developer2@devteam.example");
                    emails.Add("developer3@devteam.example");

                    emailService.CreateEmail(emails, kontrollen, kontrollenExtended);
                });
            });
            ((SettingsViewModel)BindingContext).DoingBackup = false;
        }

        async void ButtonLocalBackup_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LocalBackupView());
        }

        private void CustomEntryCell_Tapped(object sender, EventArgs e)
        {

            if (tapCount == 0)
            {

                // The timer runs once, because both branches return false.
                Device.StartTimer(TimeSpan.FromSeconds(5), () =>
                {
                    if (tapCount >= 7)
                        return false;
                    else
                        tapCount = 0;
                    return false;
                });
            }

            // This check runs before the increment, so the section unlocks on the eighth tap.
            // Detaching the handler stops it from being added twice.
            if (tapCount == 7)
            {
                versionViewCell.IsEnabled = false;
                versionViewCell.Tapped -= CustomEntryCell_Tapped;

                TableSection email_entwicker = new TableSection(TranslationModule.GetInstance().Translate("LanroRen.HeaderDebugSettings", "Entwickler-Einstellungen"));

                email_entwicker.Add(email1);
                email_entwicker.Add(email2);

                // The indicator cell is taken out of the backup section and moved into the
                // developer section.
                tabKontrolleSichern.Remove(indikatorCell);
                email_entwicker.Add(indikatorCell);

                tableView.Root.Add(email_entwicker);

                DependencyService.Get<Utilites.MessageService.Interfaces.IMessageService>().LongAlert(TranslationModule.GetInstance().Translate("LanroRen.NoteDebugSettingsEnabled", "Entwickler-Einstellungen freigeschaltet."));
            }
            tapCount++;
        }
    }
}
