/*
 * Lazily created single Navigator that pushes pages onto the navigation stack of the application's
 * main page, which App sets up as a NavigationPage.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanroRen.Utilites.Helper
{
    /// <summary>
    ///     Öffnet Seiten im Navigationsstapel der Anwendung.
    /// </summary>
    public class Navigator
    {
        private static Navigator _Instance;

        public static Navigator GetInstance()
        {
            if (_Instance == null)
            {
                _Instance = new Navigator();
            }
            return _Instance;
        }

        public Task NavigateAsync(Page page)
        {
            return Application.Current.MainPage.Navigation.PushAsync(page);
        }
    }
}
