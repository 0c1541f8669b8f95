// Stand-in for Mono.Android: Android.Content (Context, Intent, IntentFilter, BroadcastReceiver) and Android.Content.PM.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            // Only the layout inflater is served, and every other name gives null, where Android
            // returns the named system service.
            return name == LayoutInflaterService ? new Android.Views.LayoutInflater(this) : null;
        }

        /// <summary>
        /// Points at the user's Personal folder and builds a new File on each read, rather than an
        /// app-private files directory as on Android.
        /// </summary>
        public Java.IO.File FilesDir => new Java.IO.File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));

        public virtual ComponentName StartService(Intent service) => Android.App.SystemServer.StartService(this, service);

        public virtual bool StopService(Intent service) => Android.App.SystemServer.StopService(service);

        public virtual void StartActivity(Intent intent) => Android.App.SystemServer.StartActivity(intent);

        public virtual void SendBroadcast(Intent intent) => Android.App.SystemServer.SendBroadcast(this, intent);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Android.App.SystemServer.RegisterReceiver(receiver, filter);
            // Always returns null, while Android returns the current sticky broadcast that matches
            // the filter, if there is one.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Android.App.SystemServer.UnregisterReceiver(receiver);
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Type type)
        {
            ClassType = type;
        }

        public Type ClassType { get; }

        public string ClassName => ClassType.FullName;
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        SingleTop = 0x20000000
    }

    public enum IntentFilterPriority
    {
        LowPriority = -1000,
        HighPriority = 1000
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(type);
        }

        public string Action { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        public ComponentName Component { get; set; }

        public Bundle Extras { get; } = new Bundle();

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        private Intent Put(string name, object value)
        {
            Extras.Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, string[] value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, Java.Lang.ICharSequence value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => Put(name, new List<IParcelable>(value));

        public bool HasExtra(string name) => Extras.Values.ContainsKey(name);

        public void RemoveExtra(string name) => Extras.Values.Remove(name);

        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.Values.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

        public string GetStringExtra(string name) => Extras.Values.TryGetValue(name, out var v) ? v as string : null;

        public string[] GetStringArrayExtra(string name) => Extras.Values.TryGetValue(name, out var v) ? v as string[] : null;

        public Java.Lang.ICharSequence GetCharSequenceExtra(string name) => Extras.Values.TryGetValue(name, out var v) ? v as Java.Lang.ICharSequence : null;

        public IParcelable GetParcelableExtra(string name) => Extras.Values.TryGetValue(name, out var v) ? v as IParcelable : null;

        public IList<IParcelable> GetParcelableArrayListExtra(string name) => Extras.Values.TryGetValue(name, out var v) ? v as IList<IParcelable> : null;

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();

        /// <summary>
        /// Holds actions only, with no AddAction and no category or data matching as in Android's
        /// IntentFilter.
        /// </summary>
        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        public int Priority { get; set; }

        public bool HasAction(string action) => actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}
