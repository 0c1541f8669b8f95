/*
 * Hosts the Xamarin.Forms app on Android and keeps a static reference to the most recently created
 * activity, so static methods can start or stop the background service, store a task delegate and
 * message, and run that delegate. StartBackgroundService stores the task and message on that
 * instance, then sends a start intent to the service. When the activity resumes with a
 * background-ends extra, it rebuilds the result from the intent extras, passes it to the service's
 * result callback and stops the service. A broadcast receiver is registered in OnResume and
 * unregistered in OnPause.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Android.Content;
using Android.Views;
using LanroRen.Utilites;

namespace LanroRen.Droid
{
    [Activity(Label = "LanroRen.Pro", MainLauncher = true, Icon = "@drawable/app_yellow", Theme = "@style/MainTheme.Splash", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Set in OnCreate. Every static member checks it for null and, when no activity exists,
        /// does nothing or returns a fallback.
        /// </summary>
        private static MainActivity _Instance { get; set; }
        private Func<object, Task<CheckResult>> _BackgroundTask { get; set; }


        /// <summary>
        /// Created once per OnCreate. OnResume registers it and OnPause unregisters it, so the two
        /// calls stay paired across the activity lifecycle.
        /// </summary>
        private Backgrounding.BackgroundTaskBroadcastReceiver receiver;

        protected override void OnCreate(Bundle bundle)
        {
            _Instance = this;
            // Requests the action bar and swaps the splash theme named in the attribute for the
            // main theme, before base.OnCreate and before any content is set.
            Window.RequestFeature(WindowFeatures.ActionBar);
            SetTheme(Resource.Style.MainTheme);
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);
            Forms.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);

            receiver = new Backgrounding.BackgroundTaskBroadcastReceiver();

            LoadApplication(new App());
        }

        public static void StartBackgroundService(Func<object,Task<CheckResult>> backgroundTask, string message)
        {
            if (_Instance != null)
            {
                // The message and delegate are stored before the service is started, so
                // GetBackgroundMessage and RunBackgroundTask can return them once the service is
                // running.
                _Instance._BackgroundMessage = message;
                _Instance._BackgroundTask = backgroundTask;

                var intent = new Intent(_Instance, typeof(Backgrounding.DroidBackgroundService));
                intent.SetAction("LanroRen.action.START_SERVICE");

                _Instance.StartService(intent);
            }
        }

        private string _BackgroundMessage { get; set; }
        public static string GetBackgroundMessage
        {
            get
            {
                if (_Instance != null)
                    return _Instance._BackgroundMessage;
                else
                    return string.Empty;
            }
        }

        public static void StopBackgroundService()
        {
           
            if (_Instance != null)
            {
                Intent intent = new Intent(_Instance, typeof(Backgrounding.DroidBackgroundService));
                intent.SetAction("LanroRen.action.STOP_SERVICE");
                _Instance.StopService(intent);
            }
        }

        /// <summary>
        /// Invokes the stored delegate with a null argument. Without an activity it returns an
        /// already completed failed result whose message is "Error".
        /// </summary>
        public static Task<CheckResult> RunBackgroundTask()
        {
            if (_Instance != null)
                return _Instance._BackgroundTask(null);
            else
                return Task.FromResult(new CheckResult() { CheckIsOK = false, Message = "Error" });
        }

        protected override void OnResume()
        {
            base.OnResume();
            var current = this.Intent;
            bool backGroundEnds = current.GetBooleanExtra("LanroRen.action.BACKGROUND_ENDS", false);
            // The extra is removed right after it is read, so a later resume with the same intent
            // does not deliver the result a second time.
            current.RemoveExtra("LanroRen.action.BACKGROUND_ENDS");
            if (backGroundEnds)
            {
                // Missing flags default to false, and a missing message comes back as null.
                bool checkisOK = current.GetBooleanExtra("broadcast_checkisok", false);
                bool configupdateisneeded = current.GetBooleanExtra("broadcast_configupdateisneeded", false);
                string message = current.GetStringExtra("broadcast_message");

                Backgrounding.DroidBackgroundService.CallBackgroundTaskResult(new CheckResult() { CheckIsOK = checkisOK, Message = message,ConfigurationUpdateNeeded= configupdateisneeded });
                StopBackgroundService();
            }

            // Registered with high priority for the background-task notification action.
            RegisterReceiver(this.receiver, new IntentFilter("LanroRen.Notification.Action.BackgroundTask") { Priority = (int)IntentFilterPriority.HighPriority });
        }

        protected override void OnPause()
        {
            UnregisterReceiver(this.receiver);
            base.OnPause();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
