// Stand-in for Xamarin.Forms: the element tree, name scopes, VisualElement, View and the layout base (headless, no layout pass).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    // A list that tells its owner about added and removed items.
    internal class HookList<T> : Collection<T>
    {
        readonly Action<T> _added;
        readonly Action<T> _removed;

        public HookList(Action<T> added, Action<T> removed)
        {
            _added = added;
            _removed = removed;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _added?.Invoke(item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            _removed?.Invoke(old);
            _added?.Invoke(item);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            _removed?.Invoke(old);
        }

        protected override void ClearItems()
        {
            var old = new List<T>(this);
            base.ClearItems();
            foreach (var item in old)
                _removed?.Invoke(item);
        }
    }

    public class Element : BindableObject
    {
        static readonly IReadOnlyList<Element> NoChildren = new Element[0];

        Element _parent;
        readonly List<Element> _children = new List<Element>();

        public Guid Id { get; } = Guid.NewGuid();

        public string StyleId { get; set; }

        public string AutomationId { get; set; }

        public string ClassId { get; set; }

        /// <summary>The x:Name given in XAML (headless hook: lets a host address controls by name).</summary>
        public string XName { get; set; }

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value)
                    return;
                OnPropertyChanging();
                _parent?._children.Remove(this);
                _parent = value;
                if (value != null)
                {
                    value._children.Add(this);
                    SetInheritedBindingContext(this, value.BindingContext);
                }
                OnParentSet();
                OnPropertyChanged();
            }
        }

        /// <summary>The element's children in display order (layout children, content, cells...).</summary>
        public virtual IReadOnlyList<Element> LogicalChildren => NoChildren;

        /// <summary>Tells listeners (PropertyChanged "LogicalChildren") that a computed LogicalChildren list changed.</summary>
        protected internal void OnLogicalChildrenChanged()
        {
            OnPropertyChanged(nameof(LogicalChildren));
        }

        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;

        protected virtual void OnParentSet()
        {
        }

        protected virtual void OnChildAdded(Element child)
        {
            child.Parent = this;
            ChildAdded?.Invoke(this, new ElementEventArgs(child));
        }

        protected virtual void OnChildRemoved(Element child)
        {
            if (child.Parent == this)
                child.Parent = null;
            ChildRemoved?.Invoke(this, new ElementEventArgs(child));
        }

        protected override void OnBindingContextChanged()
        {
            var context = BindingContext;
            foreach (var child in _children.ToArray())
                SetInheritedBindingContext(child, context);
            base.OnBindingContextChanged();
        }

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null)
                    return scope.FindByName(name);
            }
            return null;
        }

        /// <summary>Registers a name in the nearest name scope (one is created on this element when none exists).</summary>
        public void RegisterName(string name, object scopedElement)
        {
            INameScope scope = null;
            for (Element e = this; e != null && scope == null; e = e.Parent)
                scope = NameScope.GetNameScope(e);
            if (scope == null)
            {
                scope = new NameScope();
                NameScope.SetNameScope(this, scope);
            }
            scope.RegisterName(name, scopedElement);
            if (scopedElement is Element element)
                element.XName = name;
        }
    }

    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element)
        {
            Element = element;
        }

        public Element Element { get; }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            return element.FindByName(name) is T t ? t : default(T);
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) =>
            {
                ((Style)o)?.Unapply(b);
                ((Style)n)?.Apply(b);
            });

        NavigationProxy _navigation;
        ResourceDictionary _resources;
        IList<TriggerBase> _triggers;
        IList<string> _styleClass;

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public double WidthRequest
        {
            get => (double)GetValue(WidthRequestProperty);
            set => SetValue(WidthRequestProperty, value);
        }

        public double HeightRequest
        {
            get => (double)GetValue(HeightRequestProperty);
            set => SetValue(HeightRequestProperty, value);
        }

        public double MinimumWidthRequest
        {
            get => (double)GetValue(MinimumWidthRequestProperty);
            set => SetValue(MinimumWidthRequestProperty, value);
        }

        public double MinimumHeightRequest
        {
            get => (double)GetValue(MinimumHeightRequestProperty);
            set => SetValue(MinimumHeightRequestProperty, value);
        }

        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        public double Rotation
        {
            get => (double)GetValue(RotationProperty);
            set => SetValue(RotationProperty, value);
        }

        public double TranslationX
        {
            get => (double)GetValue(TranslationXProperty);
            set => SetValue(TranslationXProperty, value);
        }

        public double TranslationY
        {
            get => (double)GetValue(TranslationYProperty);
            set => SetValue(TranslationYProperty, value);
        }

        public bool InputTransparent
        {
            get => (bool)GetValue(InputTransparentProperty);
            set => SetValue(InputTransparentProperty, value);
        }

        public Style Style
        {
            get => (Style)GetValue(StyleProperty);
            set => SetValue(StyleProperty, value);
        }

        public IList<string> StyleClass
        {
            get => _styleClass ?? (_styleClass = new List<string>());
            set => _styleClass = value;
        }

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set => _resources = value;
        }

        public IList<TriggerBase> Triggers =>
            _triggers ?? (_triggers = new HookList<TriggerBase>(t => t.AttachTo(this), t => t.DetachFrom(this)));

        /// <summary>
        /// Width always gives -1 in this stub, because no layout pass ever runs; in Xamarin.Forms,
        /// Width is a bindable property that starts at -1 and is set to the allocated size once the
        /// element is laid out.
        /// </summary>
        public double Width => -1;

        /// <summary>
        /// Height always gives -1 in this stub, for the same reason as Width; in Xamarin.Forms it
        /// holds the allocated height after layout.
        /// </summary>
        public double Height => -1;

        public bool IsFocused { get; private set; }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        internal NavigationProxy NavigationProxy => _navigation ?? (_navigation = new NavigationProxy(this));

        public INavigation Navigation => NavigationProxy;

        /// <summary>
        /// This stub sets IsFocused and raises Focused itself when the element is enabled and
        /// visible. In Xamarin.Forms, focus is requested from the platform renderer, and IsFocused
        /// changes only when the platform reports it.
        /// </summary>
        public bool Focus()
        {
            if (!IsEnabled || !IsVisible)
                return false;
            if (!IsFocused)
            {
                IsFocused = true;
                OnPropertyChanged(nameof(IsFocused));
                Focused?.Invoke(this, new FocusEventArgs(this, true));
            }
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused)
                return;
            IsFocused = false;
            OnPropertyChanged(nameof(IsFocused));
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        readonly IList<IGestureRecognizer> _gestureRecognizers;

        protected View()
        {
            _gestureRecognizers = new HookList<IGestureRecognizer>(
                g => { if (g is Element e) e.Parent = this; },
                g => { if (g is Element e && e.Parent == this) e.Parent = null; });
        }

        public Thickness Margin
        {
            get => (Thickness)GetValue(MarginProperty);
            set => SetValue(MarginProperty, value);
        }

        public LayoutOptions HorizontalOptions
        {
            get => (LayoutOptions)GetValue(HorizontalOptionsProperty);
            set => SetValue(HorizontalOptionsProperty, value);
        }

        public LayoutOptions VerticalOptions
        {
            get => (LayoutOptions)GetValue(VerticalOptionsProperty);
            set => SetValue(VerticalOptionsProperty, value);
        }

        public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers;
    }

    public interface IViewContainer<T> where T : VisualElement
    {
        IList<T> Children { get; }
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public bool IsClippedToBounds
        {
            get => (bool)GetValue(IsClippedToBoundsProperty);
            set => SetValue(IsClippedToBoundsProperty, value);
        }

        public event EventHandler LayoutChanged;

        /// <summary>
        /// Here this only raises LayoutChanged and never measures anything or calls LayoutChildren.
        /// In Xamarin.Forms, ForceLayout runs a real layout pass over the children.
        /// </summary>
        public void ForceLayout()
        {
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// In Xamarin.Forms this method is abstract on Layout, and the layout pass calls it with
        /// the allocated bounds. Here it is virtual with an empty body and is never called.
        /// </summary>
        protected virtual void LayoutChildren(double x, double y, double width, double height)
        {
        }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout, IViewContainer<T> where T : View
    {
        readonly HookList<T> _children;

        protected Layout()
        {
            _children = new HookList<T>(v => { OnChildAdded(v); OnAdded(v); }, v => { OnChildRemoved(v); OnRemoved(v); });
        }

        public IList<T> Children => _children;

        public override IReadOnlyList<Element> LogicalChildren => new List<Element>(_children);

        protected virtual void OnAdded(T view)
        {
        }

        protected virtual void OnRemoved(T view)
        {
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public object FindByName(string name)
        {
            return name != null && _names.TryGetValue(name, out var o) ? o : null;
        }

        public void RegisterName(string name, object scopedElement)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name must not be empty", nameof(name));
            if (_names.ContainsKey(name))
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope", nameof(name));
            _names[name] = scopedElement;
        }

        public void UnregisterName(string name)
        {
            _names.Remove(name);
        }

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }

    public static class ResourcesExtensions
    {
        /// <summary>Looks a resource key up along the Parent chain, then in Application.Current.Resources.</summary>
        public static bool TryGetResource(this Element element, string key, out object value)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement ve && ve.Resources.TryGetValue(key, out value))
                    return true;
                if (e is Application app && app.Resources.TryGetValue(key, out value))
                    return true;
            }
            var current = Application.Current;
            if (current != null && current.Resources.TryGetValue(key, out value))
                return true;
            value = null;
            return false;
        }
    }
}
