// Stand-in for Xamarin.Forms: Application (MainPage, Properties, Resources, lifecycle) (headless).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        static Application s_current;
        static readonly ModalNavigation s_noAppModal = new ModalNavigation();

        readonly ModalNavigation _modal = new ModalNavigation();
        Page _mainPage;
        ResourceDictionary _resources;
        Dictionary<string, object> _properties;

        public Application()
        {
            Current = this;
        }

        public static Application Current
        {
            get => s_current;
            set => s_current = value;
        }

        internal static ModalNavigation ModalNavigation => s_current?._modal ?? s_noAppModal;

        /// <summary>Set once the platform has shown the MainPage; from then on MainPage changes raise Appearing/Disappearing.</summary>
        internal bool Shown { get; set; }

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (_mainPage == value)
                    return;
                OnPropertyChanging();
                var old = _mainPage;
                if (old != null)
                {
                    _modal.Clear();
                    old.SendDisappearing();
                    if (old.Parent == this)
                        old.Parent = null;
                }
                _mainPage = value;
                value.Parent = this;
                OnPropertyChanged();
                if (Shown)
                    value.SendAppearing();
            }
        }

        public override IReadOnlyList<Element> LogicalChildren => _mainPage == null ? new Element[0] : new Element[] { _mainPage };

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set => _resources = value;
        }

        public IDictionary<string, object> Properties => _properties ?? (_properties = LoadProperties());

        public event EventHandler<Page> PageAppearing;
        public event EventHandler<Page> PageDisappearing;

        internal void OnPageAppearing(Page page) => PageAppearing?.Invoke(this, page);

        internal void OnPageDisappearing(Page page) => PageDisappearing?.Invoke(this, page);

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        public void SendStart()
        {
            OnStart();
        }

        public void SendSleep()
        {
            OnSleep();
            SavePropertiesAsync();
        }

        public void SendResume()
        {
            Current = this;
            OnResume();
        }

        static string PropertiesFile =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "PropertyStore.forms");

        static readonly Type[] KnownTypes =
        {
            typeof(string), typeof(bool), typeof(int), typeof(long), typeof(uint), typeof(double), typeof(float),
            typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Guid)
        };

        static Dictionary<string, object> LoadProperties()
        {
            try
            {
                if (File.Exists(PropertiesFile))
                {
                    using (var stream = File.OpenRead(PropertiesFile))
                    {
                        var serializer = new DataContractSerializer(typeof(Dictionary<string, object>), KnownTypes);
                        return (Dictionary<string, object>)serializer.ReadObject(stream);
                    }
                }
            }
            catch (Exception)
            {
            }
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// The dictionary is written synchronously before the completed task is returned, so IO
        /// errors surface in the caller, SendSleep included; in Xamarin.Forms this method is
        /// asynchronous.
        /// </summary>
        public Task SavePropertiesAsync()
        {
            if (_properties == null)
                return Task.CompletedTask;
            var file = PropertiesFile;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var stream = File.Create(file))
            {
                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>), KnownTypes);
                serializer.WriteObject(stream, _properties);
            }
            return Task.CompletedTask;
        }
    }
}
