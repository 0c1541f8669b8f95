/*
 * Shows the list of inspections and turns MessagingCenter messages from the view model and the
 * transfer helper into dialogs, reloads and navigation. Each confirmation is a round trip. The
 * view model sends a request, this page shows an alert or action sheet, and the answer goes back
 * as a reply message; for the transfer question this same page handles the reply and starts the
 * transfer. The transfer result then arrives as another message, which shows success or warning
 * alerts, reloads the list and sends "UpdateUiAfterTransfer". OnAppearing must run before any of
 * these messages are handled, because that is where every subscription is registered.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using LanroRen.Utilites.Translation;
using LanroRen.Utilites;
using LanroRen.Data;
using LanroRen.Helpers;
using LanroRen.Models;
using LanroRen.Views.Settings;

namespace LanroRen.Views.Baustellenkontrolle
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaustellenkontrolleView : ContentPage
    {
        /// <summary>
        /// Set at the end of the first OnAppearing, so old-inspection deletion runs once per page
        /// instance, not on every return from a detail page.
        /// </summary>
        private bool _deleteInspectionRanAlready;

        /// <summary>
        /// Removes only the three subscriptions registered with this page as subscriber; handlers
        /// registered under Application.Current are not touched here.
        /// </summary>
        ~BaustellenkontrolleView()
        {
            MessagingCenter.Unsubscribe<BaustellenkontrolleViewModel>(this, "TranferConfirmPopUp");
            MessagingCenter.Unsubscribe<BaustellenkontrolleView, string>(this, "TranferConfirmCallBack");
            MessagingCenter.Unsubscribe<BaustellenkontrolleViewModel>(this, "ShowPopUp");
        }
        public BaustellenkontrolleView()
        {
            InitializeComponent();
            // Every handler below reaches the view model with an "as" cast on BindingContext, so a
            // BindingContext of another type would make those casts yield null.
            BindingContext = new BaustellenkontrolleViewModel
            {
                Navigation = Navigation
            };
            NavigationPage.SetHasNavigationBar(this,true);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The subscriber is Application.Current rather than the page, so unsubscribing first
            // keeps repeated appearances from stacking duplicate Reload handlers, and a newer page
            // instance replaces an older one's handlers.
            MessagingCenter.Unsubscribe<SettingsViewModel>(Application.Current, "Reload");
            MessagingCenter.Unsubscribe<Initialization>(Application.Current, "Reload");
            MessagingCenter.Unsubscribe<BaustellenkontrolleDetails.BaustellenDetailsView>(Application.Current, "Reload");
            MessagingCenter.Unsubscribe<BaustellenkontrolleDetails.BaustellenDetailsViewModels>(Application.Current, "Reload");
            MessagingCenter.Unsubscribe<BaustellenkontrolleViewModel>(Application.Current, "Reload");
            MessagingCenter.Unsubscribe<KontrolleTransferHelper>(Application.Current, "Reload");
            MessagingCenter.Unsubscribe<BaustellenkontrolleDetails.BaustellenDetailsViewModels, KontrolleModel>(Application.Current, "Reload");
            // With the method group, the sending object itself is passed to Reload, whereas the
            // KontrolleTransferHelper handler passes null and the detail view model handler passes
            // its KontrolleModel payload.
            MessagingCenter.Subscribe<SettingsViewModel>(Application.Current, "Reload", (BindingContext as BaustellenkontrolleViewModel).Reload);
            MessagingCenter.Subscribe<Initialization>(Application.Current, "Reload", (BindingContext as BaustellenkontrolleViewModel).Reload);
            MessagingCenter.Subscribe<BaustellenkontrolleDetails.BaustellenDetailsView>(Application.Current, "Reload", (BindingContext as BaustellenkontrolleViewModel).Reload);
            MessagingCenter.Subscribe<BaustellenkontrolleDetails.BaustellenDetailsViewModels>(Application.Current, "Reload", (BindingContext as BaustellenkontrolleViewModel).Reload);
            MessagingCenter.Subscribe<BaustellenkontrolleViewModel>(Application.Current, "Reload", (BindingContext as BaustellenkontrolleViewModel).Reload);

            MessagingCenter.Subscribe<KontrolleTransferHelper>(Application.Current, "Reload", (o) => (BindingContext as BaustellenkontrolleViewModel).Reload(null));

            MessagingCenter.Subscribe<BaustellenkontrolleDetails.BaustellenDetailsViewModels, KontrolleModel>(Application.Current, "Reload", (sender, kontrolle) => (BindingContext as BaustellenkontrolleViewModel).Reload(kontrolle));

            MessagingCenter.Unsubscribe<BaustellenkontrolleViewModel>(this, "ShowPopUp");
            // Delete confirmation: the translated yes/no answer goes back as a bool under
            // "CallBack" with this page as sender, for whichever subscriber listens for it.
            MessagingCenter.Subscribe<BaustellenkontrolleViewModel>(this, "ShowPopUp", async (o) =>
            {
                var result = await DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Loeschen?", "Löschen?"),
                      TranslationModule.GetInstance().Translate("LanroRen.Are you sure you want to delete the control?", "Sind Sie sicher, dass Sie die Kontrolle löschen wollen?"),
                      TranslationModule.GetInstance().Translate("LanroRen.Yes", "Ja"),
                      TranslationModule.GetInstance().Translate("LanroRen.No", "Nein"));

                MessagingCenter.Send<BaustellenkontrolleView, bool>(this, "CallBack", result);
            });

            //Subscribe for Plausibility Check MessageBox
            MessagingCenter.Unsubscribe<KontrolleTransferHelper>(Application.Current, "DisplayPlausabilityCheckResult");
            // Shows the helper's plausibility message without awaiting the alert, so the handler
            // returns while the alert is still open.
            MessagingCenter.Subscribe<KontrolleTransferHelper>(Application.Current, "DisplayPlausabilityCheckResult", (o) =>
            {
                DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Warning", "Warning"),
                    o.PlausabilityCheckResult.Message, TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
            });

            MessagingCenter.Unsubscribe<object, bool>(Application.Current, "DisplayTransferyCheckResult");
            
            //Subscribe for Transfer Check MessageBox
            MessagingCenter.Subscribe<object, bool>(Application.Current, "DisplayTransferyCheckResult", async (sender, configurationUpdateNeeded) =>
            {
                // The handler removes itself on first use, so one transfer result is shown at most
                // once until the next OnAppearing registers it again.
                MessagingCenter.Unsubscribe<object, bool>(Application.Current, "DisplayTransferyCheckResult");

                // Success needs a non-null result with CheckIsOK and status exactly "TRANSFERRED";
                // the text's {0}, {1} and {2} are filled with the inspection type's designation,
                // the company's designation and the current time.
                if (KontrolleTransferHelper.TransferCheckResult !=null && KontrolleTransferHelper.TransferCheckResult.CheckIsOK && KontrolleTransferHelper.TransferCheckResult.TransferStatus == "TRANSFERRED")
                {
                    // On "Windows" and "WinPhone" the success alert is skipped, but the
                    // configuration note below still appears.
                    if (!Device.RuntimePlatform.Equals("Windows") && !Device.RuntimePlatform.Equals("WinPhone"))
                    {
                        await DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Übertragen", "Transfer"),
                                       Utils.SaveFormat(
                                           TranslationModule.GetInstance().Translate("LanroRen.TransferSuccess", "Die Kontrolle {0} der Firma {1} vom {2} wurde erfolgreich übertragen."),
                                           CheckKontrolle.Kontrolle.BaustellenArt.Bezeichnung,
                                           CheckKontrolle.Kontrolle.Firma.Bezeichnung,
                                           DateTime.Now),
                                       TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
                    }

                    await Task.Delay(10);

                    //Display the User a Note after a Configuration Update was received and has been applied.
                    if (configurationUpdateNeeded)
                    {
                        // After the note is closed, the current UTC time is stored under
                        // LatestConfigUpdateNoteDate, and the predicate replaces any record with
                        // that key, so a single entry is kept.
                        await DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Note", "Note"),
                            TranslationModule.GetInstance().Translate("LanroRen.UpdateConfigurationNote",
                            "Es liegen neue Kontrolldaten vor. Bitte führen Sie eine Aktualsierung der Anwenung durch."),
                            TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));

                        //Remember the last time the User was informed about teh Configuration Changes.
                        new Datenbank<AppInfoModel>().HinzufügenOderErsetzen(
                            new AppInfoModel(AppInfoModel.AppInfoKeys.LatestConfigUpdateNoteDate, DateTime.Now.ToUniversalTime().ToString()),
                            p => p.AppInfoKey == AppInfoModel.AppInfoKeys.LatestConfigUpdateNoteDate);
                    }


                }
                //In case the result is Negative, the Cause of it was a missing Auftraggeber, Inform the User.
                else if (KontrolleTransferHelper.TransferCheckResult !=null && !KontrolleTransferHelper.TransferCheckResult.CheckIsOK && KontrolleTransferHelper.TransferCheckResult.Message.Contains(TranslationModule.GetInstance().Translate("LanroRen.MeldungAuftraggeberEntzogen", "MeldungAuftraggeberEntzogen")))
                {
                    // Reached only for a failed check whose message contains the translated
                    // "MeldungAuftraggeberEntzogen" text; other failures and a null result show no
                    // alert but still reload below.
                    if (!Device.RuntimePlatform.Equals("Windows") && !Device.RuntimePlatform.Equals("WinPhone"))
                    {
                        await DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Warning", "Warnung"),
                            TranslationModule.GetInstance().Translate("LanroRen.MeldungAuftraggeberEntzogen", "Sie sind für diesen Auftraggeber nicht mehr autorisiert. Bitte wenden Sie sich an Ihren Administrator."),
                            TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
                    }
                    await Task.Delay(10);
                }


                // The reload and the "UpdateUiAfterTransfer" message run on every path, including
                // a null TransferCheckResult.
                await Task.Delay(10); //Just in case, Do NOT Remove, Needed for the MessageBoxes to show.
                (BindingContext as BaustellenkontrolleViewModel).Reload(null);
                await Task.Delay(10);
                MessagingCenter.Send<BaustellenkontrolleView>(this, "UpdateUiAfterTransfer");
                await Task.Delay(10);
            });

            MessagingCenter.Unsubscribe<BaustellenkontrolleViewModel>(this, "TranferConfirmPopUp");
            // The action sheet has "No" as its cancel button and "Yes" as its only other button;
            // the chosen label is posted to "TranferConfirmCallBack", which this page handles just
            // below.
            MessagingCenter.Subscribe<BaustellenkontrolleViewModel>(this, "TranferConfirmPopUp", async (o) =>
            {
                var result = await DisplayActionSheet(TranslationModule.GetInstance().Translate("LanroRen.UbertagenKontrolle", "Transfer kontrolle?"),
                    TranslationModule.GetInstance().Translate("LanroRen.No", "Nein"), TranslationModule.GetInstance().Translate("LanroRen.Yes", "Ja"));

                MessagingCenter.Send<BaustellenkontrolleView, string>(this, "TranferConfirmCallBack", result);
            });

            MessagingCenter.Unsubscribe<BaustellenkontrolleView, string>(this, "TranferConfirmCallBack");
            MessagingCenter.Subscribe<BaustellenkontrolleView, string>(this, "TranferConfirmCallBack", async (BaustellenkontrolleView sender, string antwort) =>
            {
                // Compares against the same translated label used for the button, so only the
                // "Yes" choice starts a transfer.
                if (antwort == TranslationModule.GetInstance().Translate("LanroRen.Yes", "Ja"))
                {
                    (BindingContext as BaustellenkontrolleViewModel).Processing = true;

                    var kontrolle = (BindingContext as BaustellenkontrolleViewModel).KontrolleToTransfer;
                    if (kontrolle != null)
                    {
                        // TransferData runs on a thread-pool thread and is awaited, so Processing
                        // is reset only after it returns; with no KontrolleToTransfer, the flag is
                        // only toggled.
                        await Task.Run(() => //Start transferring in new thread
                        {
                            KontrolleTransferHelper.GetInstance().TransferData(kontrolle);
                        });
                    }
                    (BindingContext as BaustellenkontrolleViewModel).Processing = false;
                }
            });

            MessagingCenter.Unsubscribe<BaustellenkontrolleViewModel>(this, "ChangeButton");
            // Switches the add button to an hourglass icon; OnDisappearing restores "ic_add.png".
            // After a 1 ms yield, Windows and WinPhone also resize the main window.
            MessagingCenter.Subscribe<BaustellenkontrolleViewModel>(this, "ChangeButton", async o =>
            {
                addKontrolleButton.Icon = "ic_hourglass.png";
                await Task.Delay(1);
                if (Device.RuntimePlatform.Equals("Windows") || Device.RuntimePlatform.Equals("WinPhone"))
                {
                    DependencyService.Get<IResizeService>().ResizeMainWindow();
                }
            });

            // Resizes only on "Windows", not on "WinPhone".
            UwpResizeHelper();

            // The interval comes from the settings; the callback's bool is true when inspections
            // were deleted, and only then is the list reloaded.
            if (!_deleteInspectionRanAlready)
            {
                //Deleting Inspections and Event Related Old Inspections.
                Initialization.Instance.DeleteInspectionsByInterval(Settings.Settings.DeleteInspectionsInterval, b =>
                {
                    //If there was Inspetions Deleted, Reload the ListView.
                    if (b)
                    {
                        (BindingContext as BaustellenkontrolleViewModel).Reload(null);
                    }
                });
            }

            _deleteInspectionRanAlready = true;
        }
        protected override void OnDisappearing()
        {
            // Only page-scoped subscriptions are removed here; the Reload, plausibility and
            // transfer-result handlers under Application.Current and the "ChangeButton" handler
            // stay registered.
            MessagingCenter.Unsubscribe<BaustellenkontrolleViewModel>(this, "ShowPopUp");            
            MessagingCenter.Unsubscribe<BaustellenkontrolleViewModel>(this, "TranferConfirmPopUp");
            MessagingCenter.Unsubscribe<BaustellenkontrolleView, string>(this, "TranferConfirmCallBack");
            addKontrolleButton.Icon = "ic_add.png";

            //Try to Set to False, In case while Exiting the View for another incomlete, the processing flag is kept to true.
            base.OnDisappearing();
            (BindingContext as BaustellenkontrolleViewModel).Processing = false;            
        }

        /// <summary>
        /// Selection sets Processing, which stays true until OnDisappearing clears it as the
        /// details page is pushed.
        /// </summary>
        async void list_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {            
            // Clearing SelectedItem below fires this handler again with a null item, which this
            // check ignores.
            if (sender != null && e != null && e.SelectedItem != null)
            {
                //Turn on LoadIndicatior.
                (BindingContext as BaustellenkontrolleViewModel).Processing = true;

                var list = (ListView)sender;
                var kontrolle = e.SelectedItem as KontrolleModel;                
                
                //We Introduced a Tiny Delay To give time for the GUI to process before going to a Another View.
                await Task.Delay(10);                
                await Navigation.PushAsync(new BaustellenkontrolleDetails.BaustellenDetailsView(kontrolle));
                // Resetting the selection lets the same row be tapped again when the user comes
                // back, since ItemSelected fires only when the selection changes.
                list.SelectedItem = null;
            }
        }      

        /// <summary>
        /// Asks the platform's IResizeService to resize the main window, and only on "Windows".
        /// </summary>
        private void UwpResizeHelper()
        {
            if (Device.RuntimePlatform.Equals("Windows"))
            {
                DependencyService.Get<IResizeService>().ResizeMainWindow();
            }
        }

        /// <summary>
        /// Runs whenever a cell gets a new binding context. For a transferred inspection with more
        /// than one context action, the first one is removed: with two actions one remains, while a
        /// cell with a single action keeps it.
        /// </summary>
        private void cellB_BindingContextChanged(object sender, System.EventArgs e)
        {
            if (sender != null)
            {
                var cell = (ViewCell)sender;

                //prevent deletion of transferred controls.
                if (cell.BindingContext != null && cell.BindingContext is KontrolleModel)
                {
                    if (((KontrolleModel)cell.BindingContext).Uebertragen)
                    {
                        if (cell.ContextActions.Count() > 1)
                        {
                            cell.ContextActions.Remove(cell.ContextActions.First());
                        }
                    }
                }
            }
        }
    }
}
