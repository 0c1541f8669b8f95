using System;
using System.Collections.Generic;
using System.Linq;
using LanroRen.Data;
using LanroRen.Models;
using LanroRen.Utilites;
using LanroRen.Utilites.Helper;
using LanroRen.Utilites.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanroRen.Views.Baustellenkontrolle;
using LanroRen.Views.CustomRenders;
using LanroRen.Views.Popups;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

namespace LanroRen.Views.Zusammenfassung
{
    /// <summary>
    ///     Zeigt eine Zusammenfassung der Mängel/Kriterien an.
    ///     Die abgewählten Kriterien werden nicht angezeigt.
    /// </summary>
    public partial class ZusammenfassungView : ContentPage
    {
 
        private const uint alpha = 255;

        public ZusammenfassungView(KontrolleModel kontrolle)
        {
            InitializeComponent();
            var viewModel = new ZusammenfassungViewModel(kontrolle);
            if (BindingContext != null)
            {
                BindingContext = null;
            }
            BindingContext = viewModel;
            tabMaengel.Clear();

            if (Device.OS != TargetPlatform.Windows)
            {
                tabNotizen.Remove(notizenLabel);
                tabPositiveAspekte.Remove(positiveAspekteLabel);
                tabAnmerkungenAV.Remove(anmerkungAVLabel);
                tabUnterschriften.Remove(unterschriftenLabel);
            }

            if (Device.OS == TargetPlatform.Windows)
            {
                tabMaengel.Add(ueberschrift);
            }
      
            var size = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            if (viewModel.KontrolleMaengel != null)
            {
                var eskalationsStufen = new Datenbank<EskalationsStufeModel>().Laden().ToList();
                var bewKriterien =
                    new Datenbank<KriterienKatalogModel>().Query<KriterienKatalogModel>(
                        "SELECT * FROM [KriterienKatalogModel] WHERE [AuftraggeberID] =? AND [BaustellenArtID] =?;",
                        kontrolle.AuftraggeberID, kontrolle.BaustellenArtID).ToList();

                lock (viewModel.KontrolleMaengel)
                {
                    foreach (var model in viewModel.KontrolleMaengel)
                    {
                        var grid = new Grid
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Padding = new Thickness(15, 5)
                        };

                        grid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = 75
                        });
                        grid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = GridLength.Star
                        });
                        grid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = 60
                        });
                      
                        grid.Children.Add(new Label {Text = model.KriterienKennung,HorizontalTextAlignment = TextAlignment.End, FontSize = size,VerticalOptions = LayoutOptions.Start }, 0, 0);
                        grid.Children.Add(new Label { Text = model.KriterienText, FontSize = size ,HorizontalTextAlignment=TextAlignment.Start}, 1, 0);
                        grid.Children.Add(
                            new Label
                            {
                                Text = model.KriterienPunkte?.ToString("#0.0") ?? "",
                                FontSize = size,
                                HorizontalTextAlignment = TextAlignment.End
                            }, 2, 0);

                        var viewCell = new ViewCellWithId
                        {
                            View = grid
                        };

                        var kritModel = bewKriterien.FirstOrDefault(d => d.BewertungsKriteriumID == model.BewertungsKriteriumID);

                        if (kritModel != null)
                        {
                            var esModel = eskalationsStufen.FirstOrDefault(x => x.ID == kritModel.EskalationsStufeID);

                            if (esModel != null)
                            {
                                viewCell.View.BackgroundColor = Color.FromUint((alpha << 24) | (uint)esModel.Farbe);
                            }
                        }

                        viewCell.ID = model.ID;

                        if (model.BewertungsKriteriumID != null)
                        {
                            viewCell.Tapped += Cell_Tapped;
                        }
                        tabMaengel.Add(viewCell);
                    }
                }
            }

            if (!viewModel.IsPositiveAspekteErwaehnen)
            {
                zusammenfassungTableView.Root.Remove(tabPositiveAspekte);
            }
            if (!viewModel.IsAVEinverstandenModule)
            {
                zusammenfassungTableView.Root.Remove(tabAnmerkungenAV);
            }
            MessagingCenter.Unsubscribe<BaustellenkontrolleView>(this, "UpdateUiAfterTransfer");
            MessagingCenter.Subscribe<BaustellenkontrolleView>(this, "UpdateUiAfterTransfer", sender =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    switch (KontrolleTransferHelper.TransferCheckResult.TransferStatus)
                    {
                        case "TRANSFERRED":
                            transferKontrolleToolbarItem.Text = TranslationModule.GetInstance().Translate("LanroRen.TransferFinished", "Abgeschlossen");
                            break;

                        case "TRANSFER_CANCELATION":
                            transferKontrolleToolbarItem.Text = "Abgebrochen";
                            break;

                        case "TRANSFER_FAILED":
                            transferKontrolleToolbarItem.Text = "Gescheitert";
                            break;
                    }

                    if (Device.RuntimePlatform.Equals("Windows") || Device.RuntimePlatform.Equals("WinPhone"))
                    {
                        transferKontrolleToolbarItem.Icon = "empty.png";
                    }
                });
                MessagingCenter.Unsubscribe<BaustellenkontrolleView>(this, "UpdateUiAfterTransfer");
            });

        }

        /// <summary>
        /// Zeigt das Baustellenkontrolle View 
        /// Mit korrekter Kriterienansicht.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private async void Cell_Tapped(object sender, EventArgs e)
        {
            var kontrolleKriteriumID = (int)((sender as ViewCellWithId)?.ID);

            KontrolleKriteriumModel model = new Datenbank<KontrolleKriteriumModel>().Laden(kontrolleKriteriumID);

            await Navigator.GetInstance().NavigateAsync(await new Kontrolle.KontrolleView(((ZusammenfassungViewModel)BindingContext).Baustellenkontrolle).CreateView(model));
        }

        /// <param name="ea">Eingabeparamter von Text change ,zum validieren von input wird properti Text verwendet.</param>
        /// <param name="model">Model mit dem wird gearbeitet.</param>
        private async void ViewModel_NoteChanged(TextChangedEventArgs ea, KontrolleKriteriumModel model)
        {

            string textOhneZeilenumbruch = "";
            for (int i = 0; i < ea.NewTextValue.Count(); i++)
            {
                if (!String.IsNullOrEmpty(ea.NewTextValue))
                {
                    if (ea.NewTextValue[i] == 10)
                    {
                    }
                    else
                    {
                        textOhneZeilenumbruch = textOhneZeilenumbruch + ea.NewTextValue[i];
                    }
                }
                else
                {
                    model.Note = "";
                }

            }

            if (string.Compare(textOhneZeilenumbruch, ea.NewTextValue) != 0)
            {
                model.Note = textOhneZeilenumbruch;
            }

            await new Datenbank<KontrolleKriteriumModel>().UpdateAsync(model);
        }

        //Wird von MessageCenter aufgerufen. Methode putzt msgcenter und callpopup wird aufgerufen.
        public async void TransferConfirmPopUpAsync()
        {
			if (PopupNavigation.PopupStack.Count > 0) await Navigation.PopPopupAsync();
            var kontrolle = ((ZusammenfassungViewModel)BindingContext).Baustellenkontrolle;
            MessagingCenter.Unsubscribe<ZusammenfassungViewModel>(this, "TranferConfirmPopUp");
            if (kontrolle?.Status != null && kontrolle.Status == "IN_TRANSFER" && transferKontrolleToolbarItem != null)
            {
                transferKontrolleToolbarItem.Text = TranslationModule.GetInstance().Translate("LanroRen.CancelTransfer", "Übertragung abbrechen");
                if (Device.RuntimePlatform.Equals("Windows") || Device.RuntimePlatform.Equals("WinPhone"))
                {
                    transferKontrolleToolbarItem.Icon = "ic_transferCancel.png";
                }              
            }
            else if (kontrolle?.Status != null && kontrolle.Status == "TRANSFERRED" && transferKontrolleToolbarItem != null)
            {
                transferKontrolleToolbarItem.Text = string.Empty;
                if (Device.RuntimePlatform.Equals("Windows") || Device.RuntimePlatform.Equals("WinPhone"))
                {
                    transferKontrolleToolbarItem.Icon = "empty.png";
                }
            }
            else
            {

                var popUpModel = new PopUpModel()
                {
                    Title = TranslationModule.GetInstance().Translate("Popups.transfer.Title","Kontrollbericht auch an den Auftraggeber übertragen?"),
                    Inhalt = TranslationModule.GetInstance().Translate("Popups.transfer.Inhalt", "Möchten Sie eine E-Mail an den Auftraggeber senden?"),
                };
                
                const string EMBEDED_CONFIRM_POPUP = "LanroRen.Views.Popups.ConfirmPopupView.xaml";
                await Navigation.PushPopupAsync(new ConfirmPopupView(popUpModel, EMBEDED_CONFIRM_POPUP, transferConfirmCallBack));
            }
        }

        //Callback für popup
        private async void transferConfirmCallBack(string answer)
        {
            switch (answer)
            {
                case "Ok":
#if __WINDOWS__
                    if (transferKontrolleToolbarItem != null)
                    {
                        transferKontrolleToolbarItem.Icon = "ic_transferCancel.png";
                    }             
#endif
                    transferKontrolleToolbarItem.IsEnabled = false;
                    ((ZusammenfassungViewModel)BindingContext).IsTransferFailed = false;
                    ((ZusammenfassungViewModel)BindingContext).IsTransferInWork = true;
                    ((ZusammenfassungViewModel)BindingContext).TransferEmailCommand.Execute(null);

                    ((ZusammenfassungViewModel)BindingContext).CleanUpMessageCenter();
                    ((ZusammenfassungViewModel)BindingContext).CleanStart();
                    break;

                case "Nein":

                    MessagingCenter.Unsubscribe<ZusammenfassungViewModel>(this, "TranferConfirmPopUp");
                    MessagingCenter.Unsubscribe<ZusammenfassungViewModel>(this, "CleanStart");
                    MessagingCenter.Unsubscribe<ZusammenfassungViewModel>(this, "TranferConfirmPopUp");
                    MessagingCenter.Unsubscribe<BaustellenkontrolleView>(this, "UpdateUiAfterTransfer");
                    ((ZusammenfassungViewModel)BindingContext).CleanStart();
                    break;
            }
        }

        private void PositiveAspekte_Completed(object sender, EventArgs e)
        {
            ((ZusammenfassungViewModel)BindingContext).PositiveAspekteSpeichern();
        }

        private void Notizen_Completed(object sender, EventArgs e)
        {
            ((ZusammenfassungViewModel)BindingContext).NotizenSpeichern();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var aktuelleKontrolle = ((ZusammenfassungViewModel)BindingContext).Baustellenkontrolle;
            MessagingCenter.Unsubscribe<ZusammenfassungViewModel>(this, "TranferConfirmPopUp");
            var isWindows = Device.RuntimePlatform.Equals("Windows") || Device.RuntimePlatform.Equals("WinPhone");

            if (aktuelleKontrolle?.Status == "IN_TRANSFER" && transferKontrolleToolbarItem != null)
            {
                transferKontrolleToolbarItem.Text = TranslationModule.GetInstance().Translate("LanroRen.CancelTransfer", "Übertragung abbrechen");
                if (isWindows)
                {
                    transferKontrolleToolbarItem.Icon = "ic_transferCancel.png";
                }
            }
            else if (aktuelleKontrolle?.Status == "TRANSFERRED" && transferKontrolleToolbarItem != null)
            {
                transferKontrolleToolbarItem.Text = string.Empty;
                if (isWindows)
                {
                    transferKontrolleToolbarItem.Icon = "empty.png";
                }
            }
        }

        protected override void OnDisappearing()
        {
            ((ZusammenfassungViewModel)BindingContext).Save();
            MessagingCenter.Unsubscribe<ZusammenfassungViewModel>(this, "TranferConfirmPopUp");
            MessagingCenter.Unsubscribe<ZusammenfassungView, string>(this, "TranferConfirmCallBack");

            base.OnDisappearing();
        }

        private void Editor_Completed(object sender, EventArgs e)
        { }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
        }
    }
}
