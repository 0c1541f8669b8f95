/*
 * Shows a RubrikViewModel on a page and offers commands that show an info alert or open a
 * NoteView. The constructor sets Rubrik.Processing to true and OnAppearing clears it, so
 * Switch_OnToggled ignores toggles raised while the page is being built. After that, a toggle to
 * on removes the page from the navigation stack.
 */
using LanroRen.Utilites.Xaml;
using Xamarin.Forms;

namespace LanroRen.Views.Kontrolle
{
    public partial class KontrolleDetailView : ContentPage
    {
        public RubrikViewModel Rubrik { get; private set; }

        public KontrolleDetailView(RubrikViewModel rubrik)
        {
            Rubrik = rubrik;
            // While this stays true, Switch_OnToggled returns at once.
            Rubrik.Processing = true;

            InitializeComponent();

            if (Device.Idiom == TargetIdiom.Tablet)
                MyLayout.Orientation = ScrollOrientation.Both;

            InfoTappedCommand = new Command(o =>
            {
                // The command parameter must be a string; any other type throws here.
                var s = (string) o;
                Application.Current.MainPage.DisplayAlert(Utilites.Translation.TranslationModule.GetInstance().Translate("LanroRen.Auslegungsbeschreibung", "Auslegungsbeschreibung"), s, "OK");
            });

            NoteTappedCommand = new Command(o =>
            {
                var view = new NoteView((KriteriumNoteViewModel) o);
                Navigation.PushAsync(view);
            });

            BindingContext = Rubrik;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Rubrik.Processing = false;
        }

        public Command InfoTappedCommand { get; private set; }
        public Command NoteTappedCommand { get; private set; }

        private void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e == null)
                return;

            ((ListView) sender).SelectedItem = null;
        }

        private void Switch_OnToggled(object sender, ToggledEventArgs e)
        {
            if(Rubrik.Processing)
                return;

            // Null event args count as switched on, and switching off keeps the page open.
            if (e?.Value ?? true)
            {
                try
                {
                    // Any exception from removal is swallowed, so the page stays.
                    Navigation.RemovePage(this);
                }
                catch (System.Exception)
                {
                }
            }
        }

        private void InterneBemerkung_inKontrolle_Completed(object sender, System.EventArgs e)
        {
            ((RubrikViewModel) BindingContext).IntBemerkSpeichern();
        }

        void CustomSwitch_Toggled(object sender, ToggledEventArgs e)
        {

        }
    }
}
