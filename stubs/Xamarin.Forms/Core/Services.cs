// Stand-in for Xamarin.Forms: DependencyService, MessagingCenter and Command (headless).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum DependencyFetchTarget
    {
        GlobalInstance,
        NewInstance
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        internal Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object s_lock = new object();
        static readonly List<Type> s_types = new List<Type>();
        static readonly Dictionary<Type, Type> s_mapped = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();
        static bool s_referencesLoaded;

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (s_lock)
            {
                Scan();
                var type = Resolve(typeof(T));
                if (type == null)
                    return null;
                if (fetchTarget == DependencyFetchTarget.NewInstance)
                    return (T)Activator.CreateInstance(type, true);
                if (!s_instances.TryGetValue(type, out var instance))
                {
                    instance = Activator.CreateInstance(type, true);
                    s_instances[type] = instance;
                }
                return (T)instance;
            }
        }

        public static void Register<T>() where T : class
        {
            lock (s_lock)
            {
                if (!s_types.Contains(typeof(T)))
                    s_types.Add(typeof(T));
            }
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (s_lock)
            {
                s_mapped[typeof(T)] = typeof(TImpl);
                s_instances.Remove(typeof(TImpl));
            }
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (s_lock)
            {
                var type = instance.GetType();
                s_mapped[typeof(T)] = type;
                s_instances[type] = instance;
            }
        }

        static Type Resolve(Type wanted)
        {
            if (s_mapped.TryGetValue(wanted, out var mapped))
                return mapped;
            if (s_types.Contains(wanted) && !wanted.IsInterface && !wanted.IsAbstract)
                return wanted;
            return s_types.FirstOrDefault(t => wanted.IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);
        }

        // Reads [assembly: Dependency(typeof(X))] from every loaded assembly not read yet.
        static void Scan()
        {
            if (!s_referencesLoaded)
            {
                s_referencesLoaded = true;
                var entry = Assembly.GetEntryAssembly();
                if (entry != null)
                {
                    foreach (var name in entry.GetReferencedAssemblies())
                    {
                        try
                        {
                            Assembly.Load(name);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!s_scanned.Add(assembly) || assembly.IsDynamic)
                    continue;
                foreach (var attribute in assembly.GetCustomAttributes<DependencyAttribute>())
                    if (attribute.Implementor != null && !s_types.Contains(attribute.Implementor))
                        s_types.Add(attribute.Implementor);
            }
        }
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            /// <summary>
            /// The subscriber is held by a strong reference, so an object that never unsubscribes
            /// stays alive and keeps receiving messages; Xamarin.Forms holds subscribers through
            /// weak references and skips those that have been collected.
            /// </summary>
            public object Subscriber;
            public object Source;
            public Action<object, object> Callback;
        }

        static readonly Dictionary<(string, Type, Type), List<Subscription>> s_subscriptions =
            new Dictionary<(string, Type, Type), List<Subscription>>();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), typeof(TArgs), sender, args);
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), null, sender, null);
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null)
            where TSender : class
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            InnerUnsubscribe(message, typeof(TSender), typeof(TArgs), subscriber);
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            InnerUnsubscribe(message, typeof(TSender), null, subscriber);
        }

        /// <summary>Forgets every subscription (between test runs).</summary>
        public static void ClearSubscribers()
        {
            lock (s_subscriptions)
                s_subscriptions.Clear();
        }

        static void InnerSend(string message, Type senderType, Type argType, object sender, object args)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            List<Subscription> snapshot;
            lock (s_subscriptions)
            {
                if (!s_subscriptions.TryGetValue((message, senderType, argType), out var list))
                    return;
                snapshot = list.ToList();
            }
            foreach (var subscription in snapshot)
            {
                lock (s_subscriptions)
                {
                    // a callback earlier in this send may have unsubscribed it
                    if (!s_subscriptions.TryGetValue((message, senderType, argType), out var list) || !list.Contains(subscription))
                        continue;
                }
                if (subscription.Source == null || subscription.Source == sender)
                    subscription.Callback(sender, args);
            }
        }

        static void InnerSubscribe(object subscriber, string message, Type senderType, Type argType, object source, Action<object, object> callback)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            lock (s_subscriptions)
            {
                var key = (message, senderType, argType);
                if (!s_subscriptions.TryGetValue(key, out var list))
                    s_subscriptions[key] = list = new List<Subscription>();
                list.Add(new Subscription { Subscriber = subscriber, Source = source, Callback = callback });
            }
        }

        static void InnerUnsubscribe(string message, Type senderType, Type argType, object subscriber)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            lock (s_subscriptions)
            {
                var key = (message, senderType, argType);
                if (!s_subscriptions.TryGetValue(key, out var list))
                    return;
                list.RemoveAll(s => s.Subscriber == subscriber);
                if (list.Count == 0)
                    s_subscriptions.Remove(key);
            }
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action execute) : this(o => execute())
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
            if (canExecute == null)
                throw new ArgumentNullException(nameof(canExecute));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    internal static class CommandExtensions
    {
        /// <summary>What a control does with its Command when the user acts: runs it if it can run.</summary>
        internal static void ExecuteIfPossible(this ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }

    public sealed class Command<T> : Command
    {
        /// <summary>
        /// A null execute is accepted in this stub and fails only when the command runs with a
        /// valid parameter, whereas Xamarin.Forms throws ArgumentNullException in this constructor.
        /// </summary>
        public Command(Action<T> execute) : base(o =>
        {
            if (IsValidParameter(o))
                execute((T)o);
        })
        {
        }

        /// <summary>
        /// Neither delegate is checked for null in this stub, so a null one fails only when it is
        /// first called with a valid parameter, whereas Xamarin.Forms throws ArgumentNullException
        /// in this constructor.
        /// </summary>
        public Command(Action<T> execute, Func<T, bool> canExecute)
            : base(o =>
            {
                if (IsValidParameter(o))
                    execute((T)o);
            }, o => IsValidParameter(o) && canExecute((T)o))
        {
        }

        static bool IsValidParameter(object o)
        {
            if (o != null)
                return o is T;
            var t = typeof(T);
            return !t.IsValueType || Nullable.GetUnderlyingType(t) != null;
        }
    }
}
