// Stand-in for Mono.Android: Android.App (Activity, Service, Application) and the system side that starts services, delivers broadcasts and starts activities.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.OS;
using Xamarin.Forms;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    public enum StartCommandResult
    {
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public int ThemeResId { get; private set; }

        public bool IsResumed { get; private set; }

        public virtual void SetTheme(int resid)
        {
            ThemeResId = resid;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);

        internal void PerformResume()
        {
            OnResume();
            IsResumed = true;
        }

        internal void PerformPause()
        {
            IsResumed = false;
            OnPause();
        }
    }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy()
        {
        }

        public void StopSelf() => SystemServer.Stop(GetType());
    }

    /// <summary>Drives activities as Android's ActivityThread does and tells what the phone shows outside the app (toasts, other apps started).</summary>
    public static class Instrumentation
    {
        /// <summary>Raised with a line of text whenever the phone shows something outside the app's pages.</summary>
        public static event Action<string> Shown;

        public static void CallActivityOnCreate(Activity activity, Bundle bundle) => activity.PerformCreate(bundle);

        public static void CallActivityOnResume(Activity activity) => activity.PerformResume();

        public static void CallActivityOnPause(Activity activity) => activity.PerformPause();

        /// <summary>Activities started by the app (e.g. the mail chooser), oldest first.</summary>
        public static IReadOnlyList<Intent> StartedActivities => SystemServer.StartedActivities;

        /// <summary>Services running now.</summary>
        public static IEnumerable<Service> RunningServices => SystemServer.Services.Values;

        /// <summary>Forgets services, receivers and started activities (a fresh boot).</summary>
        public static void Reset()
        {
            SystemServer.Services.Clear();
            SystemServer.Receivers.Clear();
            SystemServer.StartedActivities.Clear();
        }

        internal static void Show(string text) => Shown?.Invoke(text);
    }

    internal static class SystemServer
    {
        internal static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        internal static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> Receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        internal static readonly List<Intent> StartedActivities = new List<Intent>();
        private static int startId;

        internal static ComponentName StartService(Context context, Intent intent)
        {
            var type = intent.Component?.ClassType;
            if (type == null || !type.IsDefined(typeof(ServiceAttribute), false))
            {
                Console.Error.WriteLine("W/ActivityManager: Unable to start service " + intent.Component?.ClassName + ": not found");
                return null;
            }
            Service service;
            lock (Services)
            {
                if (!Services.TryGetValue(type, out service))
                {
                    service = (Service)Activator.CreateInstance(type);
                    Services[type] = service;
                    // Creation runs at once, on the calling thread and before StartService
                    // returns, whereas Android calls onCreate later on the main thread; only
                    // OnStartCommand is queued to the main thread here.
                    service.OnCreate();
                }
            }
            var id = ++startId;
            Device.BeginInvokeOnMainThread(() => service.OnStartCommand(intent, 0, id));
            return intent.Component;
        }

        internal static bool StopService(Intent intent) => intent.Component != null && Stop(intent.Component.ClassType);

        internal static bool Stop(Type type)
        {
            Service service;
            lock (Services)
            {
                if (!Services.TryGetValue(type, out service))
                {
                    return false;
                }
                Services.Remove(type);
            }
            // OnDestroy runs synchronously on the thread that called StopService or StopSelf,
            // while Android calls onDestroy later on the main thread.
            service.OnDestroy();
            return true;
        }

        internal static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
            {
                Receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
            {
                if (Receivers.RemoveAll(r => r.Key == receiver) == 0)
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>Delivered on the main thread to the receivers registered at delivery time, highest priority first.</summary>
        internal static void SendBroadcast(Context context, Intent intent)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                List<KeyValuePair<BroadcastReceiver, IntentFilter>> targets;
                lock (Receivers)
                {
                    // Receivers are matched on the action alone, while Android's intent filters
                    // also check categories, data and type.
                    targets = Receivers.Where(r => r.Value.HasAction(intent.Action)).OrderByDescending(r => r.Value.Priority).ToList();
                }
                foreach (var target in targets)
                {
                    target.Key.OnReceive(context, intent);
                }
            });
        }

        internal static void StartActivity(Intent intent)
        {
            // No activity is launched: the intent is only recorded and described through
            // Instrumentation.Show. Android would throw ActivityNotFoundException when no activity
            // can handle the intent, and that cannot happen here.
            StartedActivities.Add(intent);
            var target = intent.Action == Intent.ActionChooser ? intent.GetParcelableExtra(Intent.ExtraIntent) as Intent : intent;
            if (target != null && (target.Action == Intent.ActionSendMultiple || target.HasExtra(Intent.ExtraEmail)))
            {
                Instrumentation.Show(DescribeMail(intent, target));
            }
            else
            {
                Instrumentation.Show("Activity started: " + (target?.Action ?? target?.Component?.ClassName));
            }
        }

        private static string DescribeMail(Intent chooser, Intent mail)
        {
            var text = new StringBuilder();
            text.Append("E-Mail");
            if (chooser != mail)
            {
                text.Append(" (").Append(chooser.GetStringExtra(Intent.ExtraTitle)).Append(')');
            }
            text.AppendLine(":");
            text.AppendLine("  To: " + string.Join(", ", mail.GetStringArrayExtra(Intent.ExtraEmail) ?? new string[0]));
            text.AppendLine("  Subject: " + mail.GetStringExtra(Intent.ExtraSubject));
            var body = (object)mail.GetCharSequenceExtra(Intent.ExtraText) ?? mail.GetStringExtra(Intent.ExtraText);
            text.AppendLine("  Text: " + (body?.ToString() ?? "").Trim().Replace("\n", "\n        "));
            foreach (var attachment in mail.GetParcelableArrayListExtra(Intent.ExtraStream) ?? new List<IParcelable>())
            {
                var path = (attachment as Android.Net.Uri)?.Path;
                var size = path != null && System.IO.File.Exists(path) ? new System.IO.FileInfo(path).Length + " Bytes" : "missing";
                text.AppendLine("  Attachment: " + attachment + " (" + size + ")");
            }
            return text.ToString().TrimEnd();
        }
    }
}
