// Stand-in for Xamarin.Forms: Device and the headless main loop (dispatcher and timers).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public enum TargetPlatform
    {
        Other,
        iOS,
        Android,
        WinPhone,
        Windows
    }

    public enum TargetIdiom
    {
        Unsupported,
        Phone,
        Tablet,
        Desktop,
        TV,
        Watch
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string macOS = "macOS";
        public const string GTK = "GTK";
        public const string Tizen = "Tizen";
        public const string WPF = "WPF";
        [Obsolete("WinPhone is obsolete as of version 2.3.4. Please use UWP instead.")]
        public const string WinPhone = "WinPhone";
        [Obsolete("WinRT is obsolete as of version 2.3.4. Please use UWP instead.")]
        public const string WinRT = "WinRT";

        /// <summary>
        /// RuntimePlatform and Idiom are settable statics that start as Android and Phone. In
        /// Xamarin.Forms both are read-only and come from the platform set up by Forms.Init.
        /// </summary>
        public static string RuntimePlatform { get; set; } = Android;

        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;

        [Obsolete("Use RuntimePlatform instead.")]
        public static TargetPlatform OS
        {
            get
            {
                switch (RuntimePlatform)
                {
                    case iOS: return TargetPlatform.iOS;
                    case Android: return TargetPlatform.Android;
                    case "WinPhone": return TargetPlatform.WinPhone;
                    case UWP:
                    case "WinRT":
                    case "Windows": return TargetPlatform.Windows;
                    default: return TargetPlatform.Other;
                }
            }
        }

        /// <summary>
        /// This is false whenever MainLoop is not installed, so callers that check it run their
        /// work inline on the calling thread. Xamarin.Forms asks the platform services whether the
        /// current thread is the UI thread.
        /// </summary>
        public static bool IsInvokeRequired => MainLoop.IsInstalled && !MainLoop.IsMainThread;

        [Obsolete("Use switch(RuntimePlatform) instead.")]
        public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
        {
            switch (RuntimePlatform)
            {
                case Device.iOS: return iOS;
                case Device.Android: return Android;
                case "WinPhone":
                case UWP: return WinPhone;
                default: return iOS;
            }
        }

        [Obsolete("Use switch(RuntimePlatform) instead.")]
        public static void OnPlatform(Action iOS = null, Action Android = null, Action WinPhone = null, Action Default = null)
        {
            var action = RuntimePlatform == Device.iOS ? iOS : RuntimePlatform == Device.Android ? Android
                : RuntimePlatform == UWP || RuntimePlatform == "WinPhone" ? WinPhone : null;
            (action ?? Default)?.Invoke();
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());

        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => GetNamedSize(size, targetElementType);

        // The sizes of the Android platform (sp).
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            // With no MainLoop installed, Post runs the action immediately on the calling thread,
            // before this method returns. Xamarin.Forms queues the action for the UI thread
            // instead.
            MainLoop.Post(action);
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // Callbacks run only while Pump or RunUntil is driving the loop; nothing fires on its
            // own between those calls. Each repeat is timed from when the previous callback
            // returned. Xamarin.Forms fires timers from the platform's UI loop.
            MainLoop.AddTimer(interval, callback);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>The main thread of the headless platform: a queue of actions and the Device timers, run by Pump/RunUntil.</summary>
    public static class MainLoop
    {
        sealed class Timer
        {
            public TimeSpan Interval;
            public Func<bool> Callback;
            public long Due;
        }

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainLoop.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly object s_lock = new object();
        static readonly Queue<Action> s_queue = new Queue<Action>();
        static readonly List<Timer> s_timers = new List<Timer>();
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static readonly TimeSpan IdleWindow = TimeSpan.FromMilliseconds(300);
        static Thread s_mainThread;
        static LoopContext s_context;

        /// <summary>Raised for an exception thrown by a queued action or timer (else it is written to stderr).</summary>
        public static event Action<Exception> UnhandledException;

        public static bool IsInstalled => s_mainThread != null;

        public static bool IsMainThread => s_mainThread == Thread.CurrentThread;

        /// <summary>Makes the calling thread the main thread: await continuations come back to it through the loop. A new start: work and timers left from an earlier run are dropped.</summary>
        public static void Install()
        {
            lock (s_lock)
            {
                s_queue.Clear();
                s_timers.Clear();
            }
            s_mainThread = Thread.CurrentThread;
            s_context = s_context ?? new LoopContext();
            SynchronizationContext.SetSynchronizationContext(s_context);
        }

        public static void Post(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            if (!IsInstalled)
            {
                action();
                return;
            }
            lock (s_lock)
            {
                s_queue.Enqueue(action);
                Monitor.PulseAll(s_lock);
            }
        }

        internal static void AddTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (s_lock)
            {
                s_timers.Add(new Timer { Interval = interval, Callback = callback, Due = s_clock.ElapsedTicks + ToTicks(interval) });
                Monitor.PulseAll(s_lock);
            }
        }

        static long ToTicks(TimeSpan span) => (long)(span.TotalSeconds * Stopwatch.Frequency);

        static long Now => s_clock.ElapsedTicks;

        // Runs one queued action or one due timer; false when there was nothing to do.
        static bool RunOne()
        {
            Action action = null;
            Timer timer = null;
            lock (s_lock)
            {
                if (s_queue.Count > 0)
                    action = s_queue.Dequeue();
                else
                {
                    var now = Now;
                    foreach (var t in s_timers)
                        if (t.Due <= now && (timer == null || t.Due < timer.Due))
                            timer = t;
                    if (timer != null)
                        s_timers.Remove(timer);
                }
            }
            if (action == null && timer == null)
                return false;
            var previous = SynchronizationContext.Current;
            if (s_context != null && IsMainThread)
                SynchronizationContext.SetSynchronizationContext(s_context);
            try
            {
                if (action != null)
                    action();
                else if (timer.Callback())
                {
                    lock (s_lock)
                    {
                        timer.Due = Now + ToTicks(timer.Interval);
                        s_timers.Add(timer);
                    }
                }
            }
            catch (Exception ex)
            {
                var handler = UnhandledException;
                if (handler != null)
                    handler(ex);
                else
                    Console.Error.WriteLine("Unhandled exception on the main loop: " + ex);
            }
            finally
            {
                if (IsMainThread)
                    SynchronizationContext.SetSynchronizationContext(previous);
            }
            return true;
        }

        // Waits until something is queued, a timer is due, or the limit passes.
        static void Wait(long limit)
        {
            lock (s_lock)
            {
                if (s_queue.Count > 0)
                    return;
                var until = limit;
                foreach (var t in s_timers)
                    until = Math.Min(until, t.Due);
                var ms = (int)Math.Ceiling((until - Now) * 1000.0 / Stopwatch.Frequency);
                if (ms > 0)
                    Monitor.Wait(s_lock, Math.Min(ms, 50));
            }
        }

        /// <summary>Runs queued actions and due timers until nothing happened for ~300 ms (or maxWait passes).</summary>
        public static void Pump(TimeSpan maxWait)
        {
            var end = Now + ToTicks(maxWait);
            var idleSince = Now;
            while (Now < end)
            {
                if (RunOne())
                {
                    idleSince = Now;
                    continue;
                }
                var idleEnd = idleSince + ToTicks(IdleWindow);
                if (Now >= idleEnd)
                    return;
                Wait(Math.Min(idleEnd, end));
            }
        }

        /// <summary>Runs the loop until the condition holds or the timeout passes.</summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = Now + ToTicks(timeout);
            while (!condition())
            {
                if (Now >= end)
                    return false;
                if (!RunOne())
                    Wait(end);
            }
            return true;
        }
    }
}
