using Xamarin.Forms;

namespace LanroRen.Views.Settings
{
    /// <summary>
    ///     Nimmt das im Portal geänderte Passwort auf.
    /// </summary>
    public partial class UpdatePasswordPage : ContentPage
    {
        /// <summary>
        /// refreshAfterPasswordUpdate decides whether saving sends the refresh message or shows a
        /// success alert.
        /// </summary>
        public UpdatePasswordPage(bool refreshAfterPasswordUpdate)
        {
            InitializeComponent();
            BindingContext = new UpdatePasswordViewModel(refreshAfterPasswordUpdate);
        }
    }
}
