// Stand-in for Mono.Android: Android.Views and Android.Widget (views as data, layouts inflated from the app's layout resources, toasts printed).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
    public enum WindowFeatures
    {
        NoTitle = 1,
        ActionBar = 8
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 0x10,
        AdjustPan = 0x20
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Right = 5,
        CenterVertical = 16
    }

    public class Window : Java.Lang.Object
    {
        public List<WindowFeatures> Features { get; } = new List<WindowFeatures>();

        public bool RequestFeature(WindowFeatures featureId)
        {
            Features.Add(featureId);
            return true;
        }
    }

    public class View : Java.Lang.Object
    {
        public View()
        {
        }

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; internal set; }

        public int Id { get; set; }

        public int BackgroundResource { get; private set; }

        public void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
        }

        public T FindViewById<T>(int id) where T : View
        {
            if (Id == id && this is T self)
            {
                return self;
            }
            return (this as ViewGroup)?.Children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup()
        {
        }

        public ViewGroup(Context context) : base(context)
        {
        }

        public List<View> Children { get; } = new List<View>();

        public void AddView(View child) => Children.Add(child);

        /// <summary>
        /// Calls OnLayout with changed always true and stores no bounds, while Android's layout
        /// records the frame and passes whether it changed.
        /// </summary>
        public void Layout(int l, int t, int r, int b) => OnLayout(true, l, t, r, b);

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message)
        {
        }
    }

    /// <summary>Builds views from the app's layout XML files (embedded as "Resources/layout/NAME.xml" in the assembly whose Resource class names the id).</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private readonly Context context;

        public LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root)
        {
            var resourceClass = AppResources.ResourceClass ?? throw new InflateException("No application Resource class");
            var name = AppResources.NameOf("Layout", resource) ?? throw new InflateException("Resource ID #0x" + resource.ToString("x") + " is not a layout");
            using (var stream = resourceClass.Assembly.GetManifestResourceStream("Resources/layout/" + name + ".xml"))
            {
                if (stream == null)
                {
                    throw new InflateException("Layout file missing: " + name);
                }
                // Inflation reads only android:id and android:text and knows three tags. Any other
                // tag becomes a plain View or ViewGroup, where Android creates the named class and
                // throws if it is unknown.
                var view = Build(XDocument.Load(stream).Root);
                root?.AddView(view);
                // Returns the inflated view even when root is given, while Android's Inflate
                // returns root in that case.
                return view;
            }
        }

        private View Build(XElement element)
        {
            View view;
            switch (element.Name.LocalName)
            {
                case "TextView":
                    view = new Android.Widget.TextView(context) { Text = (string)element.Attribute(AndroidNs + "text") };
                    break;
                case "EditText":
                    view = new Android.Widget.EditText(context) { Text = (string)element.Attribute(AndroidNs + "text") };
                    break;
                case "LinearLayout":
                    view = new Android.Widget.LinearLayout(context);
                    break;
                default:
                    view = element.HasElements ? new ViewGroup(context) : new View(context);
                    break;
            }
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
            {
                view.Id = AppResources.IdOf("Id", id.Substring(id.IndexOf('/') + 1));
            }
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Build(child));
            }
            return view;
        }
    }

    /// <summary>The app's Resource class, found by its [assembly: ResourceDesigner(..., IsApplication = true)].</summary>
    internal static class AppResources
    {
        private static Type resourceClass;

        internal static Type ResourceClass
        {
            get
            {
                if (resourceClass == null)
                {
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        var designer = assembly.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
                        if (designer != null && designer.IsApplication)
                        {
                            resourceClass = assembly.GetType(designer.FullName);
                        }
                    }
                }
                return resourceClass;
            }
        }

        private static Type Kind(string kind) => ResourceClass?.GetNestedType(kind);

        internal static string NameOf(string kind, int id)
        {
            return Kind(kind)?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id)?.Name;
        }

        internal static int IdOf(string kind, string name)
        {
            var field = Kind(kind)?.GetField(name);
            return field != null ? (int)field.GetRawConstantValue() : 0;
        }
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public Android.Views.GravityFlags Gravity { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : Android.Views.ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Context and duration are ignored, and Show only reports the text through
        /// Instrumentation.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Android.App.Instrumentation.Show("Toast: " + text);
    }
}
