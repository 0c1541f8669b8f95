/*
 * Android side of the shared background-service interface, registered with the Xamarin.Forms
 * dependency service. Both calls go to static MainActivity methods, and Start passes on only the
 * task and the message, not kontrolle.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;
using System;
using System.Threading.Tasks;
[assembly: Xamarin.Forms.Dependency(typeof(LanroRen.Droid.BackgroundServiceDroid))]
namespace LanroRen.Droid
{
    public class BackgroundServiceDroid : Utilites.IBackgroundService
    {
        public void Start(Func<object, Task<Utilites.CheckResult>> backgroundTask, Models.KontrolleModel kontrolle, string message)
        {
            MainActivity.StartBackgroundService(backgroundTask, message);
        }

        public void Stop()
        {
            MainActivity.StopBackgroundService();
        }
    }
}
