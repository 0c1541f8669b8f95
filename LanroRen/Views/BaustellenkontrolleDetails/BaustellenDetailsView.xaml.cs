/*
 * Code-behind of the page showing a KontrolleModel, either a new one or an existing one. Both
 * public constructors build a BaustellenDetailsViewModels and funnel into the private constructor,
 * which hands the page's Navigation to it and makes it the BindingContext. The Kontrolle button
 * checks readiness before pushing KontrolleView. The view model's SaveEvent runs when the internal
 * remark entry completes and whenever the page disappears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanroRen.Models;
using LanroRen.Utilites.Translation;
using LanroRen.Views.Kontrolle;

namespace LanroRen.Views.BaustellenkontrolleDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaustellenDetailsView : ContentPage
    {
        /// <summary>
        /// Neue Kontrolle anlegen
        /// </summary>
        public BaustellenDetailsView()
            : this(new BaustellenDetailsViewModels(true))
        {
        }

        /// <summary>
        /// Vorhandene Kontrolle bearbeiten
        /// </summary>
        public BaustellenDetailsView(KontrolleModel kontrolle)
            : this(new BaustellenDetailsViewModels(false, kontrolle))
        {
        }

        private BaustellenDetailsView(BaustellenDetailsViewModels viewModel)
        {
            InitializeComponent();
            viewModel.Navigation = Navigation;
            BindingContext = viewModel;
        }

        private BaustellenDetailsViewModels ViewModel
        {
            get { return BindingContext as BaustellenDetailsViewModels; }
        }

        private async void KontrolleButton_Clicked(object sender, EventArgs e)
        {
            if (!ViewModel.CanOpenDetails)
            {
                return;
            }

            // The readiness check comes before navigation; on failure its Message is shown in an
            // alert and the page stays where it is.
            var result = KontrolleViewModel.CheckIfAllIsReadyToOpen(ViewModel.Kontrolle);
            if (!result.CheckIsOK)
            {
                await DisplayAlert(TranslationModule.GetInstance().Translate("LanroRen.Warning", "Warnung"),
                    result.Message, TranslationModule.GetInstance().Translate("LanroRen.OK", "OK"));
                return;
            }

            await Navigation.PushAsync(new KontrolleView(ViewModel.Kontrolle));
        }

        private void InterneBemerkung_Completed(object sender, EventArgs e)
        {
            ViewModel.SaveEvent(sender, e);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Saves on every disappearance, including when KontrolleView is pushed on top, not
            // only when the page is left for good.
            ViewModel.SaveEvent(this, EventArgs.Empty);
        }
    }
}
