/*
 * Registers the shared StackLayout styles and picks the first page: the Baustellenkontrolle view
 * when stored credentials exist, otherwise the login view.
 */
using LanroRen.PasswordManager;
using LanroRen.Views.Baustellenkontrolle;
using LanroRen.Views.Login;
using Xamarin.Forms;

namespace LanroRen
{
    public class App : Application
    {
        public static string AppName
        {
            get { return "LanroRen"; }
        }

        public App()
        {
            Resources = new ResourceDictionary();
            // Thickness takes left, top, right, bottom, so the two style keys differ only in
            // vertical padding: 10 versus 5.
            Resources.Add("StackLayoutStyle", new Style(typeof(StackLayout))
            {
                Setters = { new Setter { Property = Layout.PaddingProperty, Value = new Thickness(15, 10, 15, 10) } }
            });
            Resources.Add("Padding", new Style(typeof(StackLayout))
            {
                Setters = { new Setter { Property = Layout.PaddingProperty, Value = new Thickness(15, 5, 15, 5) } }
            });

            var credentials = DependencyService.Get<ICredentialsService>();
            Page startseite;
            // A missing credentials service is treated like absent credentials and leads to the
            // login page.
            if (credentials != null && credentials.HasCredentials())
            {
                startseite = new BaustellenkontrolleView();
            }
            else
            {
                startseite = new LoginView();
            }

            // Wrapping the start page in a NavigationPage gives MainPage.Navigation a stack, which
            // Navigator and Initialization push pages onto.
            MainPage = new NavigationPage(startseite);
        }
    }
}
