/*
 * Shows locally stored backup records in a list and sends either the marked ones or all of them
 * through a platform email service. The constructor loads the records into Items and binds the
 * page to itself. Each tap relabels the send toolbar button by whether any record is marked.
 * Clicking that button disables the list, builds the selection on a worker thread and posts the
 * email creation back to the main thread.
 */
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.Utilites.EmailService.Interfaces;
using LanroRen.Utilites.Translation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanroRen.Views.LocalBackup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalBackupView : ContentPage
    {
        public LocalBackupView()
        {
            InitializeComponent();
            var list = new Datenbank<LocalBackupModel>().Laden(false);
            Items = new ObservableCollection<LocalBackupModel>(list);

            // The send handler is attached only when records exist at construction, so with an
            // empty database the toolbar button does nothing.
            if (Items.Any())
                backupAuswahlSendenToolbarItem.Clicked += ToolbarItem_Clicked;

            // Binding the page to itself lets the XAML reach Items.
            BindingContext = this;
        }

        public ObservableCollection<LocalBackupModel> Items { get; set; }

        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The label is recomputed from every record's IstAusgewaehlt flag on each tap, the
            // same rule SendBackup uses to choose between marked and all records.
            if (Items.Any(x => x.IstAusgewaehlt))
                backupAuswahlSendenToolbarItem.Text = TranslationModule.GetInstance().Translate("LanroRen.ButtonSendSelected", "Auswahl senden");
            else
                backupAuswahlSendenToolbarItem.Text = TranslationModule.GetInstance().Translate("LanroRen.ButtonSendAll", "Alle senden");

            if (e.Item == null)
                return; //don't do anything if we just de-selected the row
            ((ListView) sender).SelectedItem = null; //de-select the row
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            list.IsRefreshing = true;
            list.IsEnabled = false;

            // SendBackup only queues the email work on the main thread, so the list is re-enabled
            // once that work is queued, not after the email is created.
            await Task.Run(() => SendBackup());

            list.IsEnabled = true;
            list.IsRefreshing = false;
        }

        private void SendBackup()
        {
            var selection = Items.Where(x => x.IstAusgewaehlt).ToList();

            // If no record is marked, every record is sent to the same three fixed recipients.
            if (selection.Any())
                Device.BeginInvokeOnMainThread(() =>
                {
                    var emailService = DependencyService.Get<IEmailService>();
                    var recepients = new List<string>();
                    recepients.Add("support1@backup.example");
                    recepients.Add("support2@backup.example");
                    recepients.Add("support3@backup.example");
                    emailService.CreateEmail(recepients, selection.ToArray());
                });
            else
                Device.BeginInvokeOnMainThread(() =>
                {
                    var emailService = DependencyService.Get<IEmailService>();
                    var recepients = new List<string>();
                    recepients.Add("support1@backup.example");
                    recepients.Add("support2@backup.example");
                    recepients.Add("support3@backup.example");
                    emailService.CreateEmail(recepients, Items.ToArray());
                });
        }
    }
}
