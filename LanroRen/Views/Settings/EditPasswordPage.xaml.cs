using Xamarin.Forms;

namespace LanroRen.Views.Settings
{
    /// <summary>
    ///     Ändert das Passwort des Benutzers auf dem Server.
    /// </summary>
    public partial class EditPasswordPage : ContentPage
    {
        public EditPasswordPage()
        {
            InitializeComponent();
            // Each page instance gets a fresh view model, which reads the stored credentials once
            // when it is created.
            BindingContext = new EditPasswordViewModel();
        }
    }
}
