/*
 * Android implementation of IMessageService, registered with the Forms DependencyService, that
 * shows messages as toasts from the application context so no activity reference is needed.
 */
using Android.Widget;
using LanroRen.Utilites.MessageService.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(LanroRen.Droid.MessageServiceDroid))]
namespace LanroRen.Droid
{
    /// <summary>
    ///     Kurze Meldungen als Toast.
    /// </summary>
    public class MessageServiceDroid : IMessageService
    {
        public void LongAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
        }
    }
}
