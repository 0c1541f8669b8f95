using System;
using LanroRen.Utilites.Translation;
using LanroRen.Utilites.Xaml;
using LanroRen.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;

namespace LanroRen.Views.Kontrolle
{
    /// <summary>
    ///     Detailsansicht der Rubrik einer Kontrolle.
    ///     Zeigt alle Kriterien der Rubrik in einem Listview an.
    ///     Vom Nutzer können der Prüfstatus und der Mängelstatus pro Kriterium gesetzt werden.
    ///     Ist das Kriterium als Mangel gesetzt, so kann für dieses eine Notiz erfasst werden.
    ///     Vorgesehen für Smartphones
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KontrolleDetailViewPhone : ContentPage
    {
        /// <summary>
        ///     Konstruktor
        /// </summary>
        /// <param name="rubrik">Anzuzeigende Rubrik</param>
        public KontrolleDetailViewPhone(RubrikViewModel rubrik)
        {
            Rubrik = rubrik;
            // Processing is true while InitializeComponent and BindingContext apply the bindings,
            // so switch events fired by that setup do not close the page.
            Rubrik.Processing = true;
            InitializeComponent();
            InfoTappedCommand = new Command(o =>
            {
                // The command parameter must be the description string, shown in an alert titled
                // with the translated "Auslegungsbeschreibung".
                var mes = (string) o;
                Application.Current.MainPage.DisplayAlert(
                    TranslationModule.GetInstance().Translate("LanroRen.Auslegungsbeschreibung", "Auslegungsbeschreibung"),
                    mes, "OK");
            });
            NoteTappedCommand = new Command(o =>
            {
                // The parameter must be a KriteriumNoteViewModel; its note opens as a new page on
                // this page's navigation stack.
                var noteview = new NoteView((KriteriumNoteViewModel) o);
                Navigation.PushAsync(noteview);
            });
            BindingContext = Rubrik;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only after the page is shown do toggles count as user input.
            Rubrik.Processing = false;
        }

        /// <summary>
        ///     Anzuzeigende Rubrik
        /// </summary>
        public RubrikViewModel Rubrik { get; private set; }

        public Command InfoTappedCommand { get; private set; }
        public Command NoteTappedCommand { get; private set; }

        /// <summary>
        /// Resets the selection so the row does not stay highlighted and can be selected again.
        /// </summary>
        private void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e == null)
                return;
            (sender as ListView).SelectedItem = null;
        }

        /// <summary>
        /// Ignored while Processing is set. A null args value counts as switched on, and switching
        /// on removes this page from the stack. Exceptions from RemovePage are ignored.
        /// </summary>
        private void Switch_OnToggled(object sender, ToggledEventArgs e)
        {
            if (!Rubrik.Processing)
                if (e?.Value ?? true)
                    try
                    {
                        Navigation.RemovePage(this);
                    }
                    catch (Exception)
                    {
                    }
        }


        /// <summary>
        /// The BindingContext must be a RubrikViewModel, and it saves the internal remark.
        /// </summary>
        private void InterneBemerkung_inKontrolle_Completed(object sender, EventArgs e)
        {
            ((RubrikViewModel) BindingContext).IntBemerkSpeichern();
        }

        private void CustomSwitch_Toggled(object sender, ToggledEventArgs e)
        {
        }
    }
}
