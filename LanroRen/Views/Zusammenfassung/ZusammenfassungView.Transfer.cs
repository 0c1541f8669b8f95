/*
 * Handles note editing and the transfer of a Kontrolle from the summary page. Tapping a note opens
 * a NoteView whose view model reports edits back to this page. Editing note text saves the
 * criterion and refreshes the view model's Mängel notes. The transfer toolbar item works in two
 * ways: while the Kontrolle's Status is "IN_TRANSFER" it offers to cancel, and otherwise it asks
 * for confirmation and passes the answer to TransferActionSheetCallBack. That method saves, runs a
 * plausibility check and a service compatibility check, then transfers on a background task while
 * the wait icon shows.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.Utilites;
using LanroRen.Utilites.Translation;
using LanroRen.Views.Kontrolle;
using System.Threading.Tasks;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using LanroRen.Views.CustomRenders;

namespace LanroRen.Views.Zusammenfassung
{
    public partial class ZusammenfassungView : ContentPage
    {
        async void OnShowNote(object sender, EventArgs e)
        {
            // The tapped cell's ID selects the criterion whose note is opened.
            var kriteriumID = (sender as ViewCellWithId).ID;
            var kriteriumNoteViewModel = new KriteriumNoteViewModel(kriteriumID);
            // The handler is attached before the page is pushed, so edits made in NoteView reach
            // ViewModel_NoteChanged.
            kriteriumNoteViewModel.NoteChanged += ViewModel_NoteChanged;

            await Navigation.PushAsync(new NoteView(kriteriumNoteViewModel));
        }

        async void OnNoteChanged(KontrolleKriteriumModel model, TextChangedEventArgs ea)
        {
            // The new text is written to the model first so that the database update and the
            // renewed notes both see it.
            model.Note = ea.NewTextValue;

            var data = this.BindingContext as ZusammenfassungViewModel;
            new Datenbank<KontrolleKriteriumModel>().Update(model, false);
            
            await data.RenewMaengelNotizenAsync(model);
            
            //Seite neu aufsetzen
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the notes cell is removed and added again so it is laid out anew with the
                // changed text.
                this.tabNotizen.Remove(this.NoteViewCell);
                this.tabNotizen.Add(this.NoteViewCell);
            }
        }

        async void OnTransferKontrolleClicked(object sender, EventArgs e)
        {
            var kontrolle = (this.BindingContext as ZusammenfassungViewModel).Baustellenkontrolle;

            // Only the exact status "IN_TRANSFER" leads to the cancel prompt; a null or other
            // status leads to the transfer prompt.
            if (kontrolle != null && kontrolle.Status != null && kontrolle.Status == "IN_TRANSFER")
            {
                var answer = await this.DisplayActionSheet(TranslationModule.GetInstance().Translate("LanroRen.CancelTransfer", "Übertragung abbrechen?"),
															TranslationModule.GetInstance().Translate("LanroRen.No", "Nein"),
															TranslationModule.GetInstance().Translate("LanroRen.Yes", "Ja"));

                        // The action sheet returns the chosen button's text, so the answer is
                        // compared with the same translated "Yes" string.
                        if (answer == TranslationModule.GetInstance().Translate("LanroRen.Yes", "Ja"))
                        {
                            if (kontrolle != null && kontrolle.Status != null)
                            {
                                // The status is set on the Kontrolle and on the view model, so
                                // page bindings update, then stored with HinzufügenOderErsetzen.
                                kontrolle.Status = "TRANSFER_CANCELATION";
                                (this.BindingContext as ZusammenfassungViewModel).KontrolleStatus = "TRANSFER_CANCELATION";
                                new Datenbank<KontrolleModel>().HinzufügenOderErsetzen(kontrolle, false);
                            }
                            this.transferKontrolleToolbarItem.Text = TranslationModule.GetInstance().Translate("LanroRen.Übertragen", "Übertragen");
                            if (Device.RuntimePlatform == "UWP")
                            {
                                this.transferKontrolleToolbarItem.Icon = "ic_transfer.png";
                            }
                            // Two pages are popped from the main navigation stack after
                            // cancelling.
                            await Application.Current.MainPage.Navigation.PopAsync();
                            await Application.Current.MainPage.Navigation.PopAsync();
                        }
            }
            else
            {
                var answer = await this.DisplayActionSheet(TranslationModule.GetInstance().Translate("LanroRen.ÜbertragenKontrolle", "Transfer kontrolle?"),
                                                            TranslationModule.GetInstance().Translate("LanroRen.No", "Nein"),
                                                            TranslationModule.GetInstance().Translate("LanroRen.Yes", "Ja"));
                // The callback is async void and is not awaited, so this handler returns before
                // the transfer finishes.
                this.TransferActionSheetCallBack(answer);
            }
        }

        internal async void TransferActionSheetCallBack(string answer)
        {
            var viewModel = (ZusammenfassungViewModel)BindingContext;

            // Save runs before the answer is checked, so the view model is saved even when the
            // user declines. Any answer other than "Yes", including a dismissed sheet, sets the
            // status to "NEW".
            viewModel.Save();
            var kontrolle = viewModel.Baustellenkontrolle;

            if (answer != TranslationModule.GetInstance().Translate("LanroRen.Yes", "Ja"))
            {
                viewModel.KontrolleStatus = "NEW";
                return;
            }

            try
            {
                this.waitIcon.IsVisible = true;
                this.waitIcon.IsRunning = true;
                // The short delay lets the wait icon appear before the synchronous plausibility
                // check runs.
                await Task.Delay(10);
                var result = KontrolleTransferHelper.GetInstance().PlausibilityCheck(kontrolle);
                if (!result.CheckIsOK)
                {
                    await DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Warning", "Warning"), result.Message, TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
					// A failed check clears the status to null and raises IstNichtUebertragen so
					// bound views refresh.
					kontrolle.Status = null;
					viewModel.KontrolleStatus = kontrolle.Status;
					this.OnPropertyChanged("IstNichtUebertragen");
                    this.waitIcon.IsVisible = false;
                    this.waitIcon.IsRunning = false;
					await Task.Delay(10);
                    return;
                }
                // If the compatibility check fails, the status returns to "NEW". The finally block
                // still hides the wait icon.
                if (!await Helpers.Compatibility.CheckWithService())
                {
                    viewModel.KontrolleStatus = "NEW";
                    return;
                }
                this.transferKontrolleToolbarItem.Text = TranslationModule.GetInstance().Translate("LanroRen.CancelTransfer", "Übertragung abbrechen");
                if (Xamarin.Forms.Device.OS == TargetPlatform.Windows || Xamarin.Forms.Device.OS == TargetPlatform.WinPhone)
                {
                    this.transferKontrolleToolbarItem.Icon = "ic_transferCancel.png";
                }
                // The navigation bar is hidden during the transfer and shown again in the finally
                // block.
                NavigationPage.SetHasNavigationBar(this, false);
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Application.Current.MainPage.Navigation.PopToRootAsync();
                }

                // TransferData runs on the thread pool, which keeps the UI thread free while data
                // is sent.
                await Task.Run(() => KontrolleTransferHelper.GetInstance().TransferData(kontrolle));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The finally block runs on every exit, including early returns and rethrown
                // exceptions, so the page is always restored.
                this.waitIcon.IsVisible = false;
                this.waitIcon.IsRunning = false;
                this.transferKontrolleToolbarItem.IsEnabled = true;
                NavigationPage.SetHasNavigationBar(this, true);
            }
        }
    }
}
