// Stand-in for Xamarin.Forms: resources, styles, setters and triggers (headless, really applied) and the attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        ICollection<ResourceDictionary> _merged;

        public ICollection<ResourceDictionary> MergedDictionaries => _merged ?? (_merged = new List<ResourceDictionary>());

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var value))
                    return value;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set => _inner[key] = value;
        }

        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public int Count => _inner.Count;
        public bool IsReadOnly => false;

        public void Add(string key, object value)
        {
            if (_inner.ContainsKey(key))
                throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            _inner.Add(key, value);
        }

        /// <summary>An implicit style, keyed by its target type.</summary>
        public void Add(Style style)
        {
            // A second implicit style for the same target type silently replaces the first in this
            // stub, whereas Xamarin.Forms adds it under that key through Add(key, value) and so
            // throws on the duplicate.
            _inner[style.TargetType.FullName] = style;
        }

        public void Add(ResourceDictionary mergedResourceDictionary)
        {
            MergedDictionaries.Add(mergedResourceDictionary);
        }

        public void Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);

        public bool ContainsKey(string key) => TryGetValue(key, out _);

        public bool TryGetValue(string key, out object value)
        {
            if (_inner.TryGetValue(key, out value))
                return true;
            if (_merged != null)
                foreach (var merged in _merged.Reverse())
                    if (merged.TryGetValue(key, out value))
                        return true;
            value = null;
            return false;
        }

        public bool Remove(string key) => _inner.Remove(key);
        public bool Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Remove(item);
        public void Clear() => _inner.Clear();
        public bool Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _inner.GetEnumerator();
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        // A Binding as value is applied as a binding in the style layer's place.
        internal void Apply(BindableObject target, bool fromStyle, object key)
        {
            if (Property == null)
                return;
            if (Value is BindingBase binding)
            {
                target.SetBinding(Property, binding);
                return;
            }
            if (fromStyle)
                target.SetStyleValue(Property, Value, true);
            else
                target.SetTriggerValue(Property, key, Value, true);
        }

        internal void Unapply(BindableObject target, bool fromStyle, object key)
        {
            if (Property == null)
                return;
            if (Value is BindingBase)
            {
                target.RemoveBinding(Property);
                return;
            }
            if (fromStyle)
                target.SetStyleValue(Property, null, false);
            else
                target.SetTriggerValue(Property, key, null, false);
        }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        readonly List<BindableObject> _targets = new List<BindableObject>();

        public Style()
        {
        }

        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public string BaseResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }
        public string Class { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        IEnumerable<Style> Chain()
        {
            var chain = new List<Style>();
            for (var s = this; s != null; s = s.BasedOn)
                chain.Insert(0, s);
            return chain;
        }

        /// <summary>
        /// Only the BasedOn chain is walked; BaseResourceKey is never looked up in this stub,
        /// whereas Xamarin.Forms resolves it as a dynamic resource to find the base style.
        /// </summary>
        internal void Apply(BindableObject target)
        {
            _targets.Add(target);
            foreach (var style in Chain())
            {
                foreach (var setter in style.Setters)
                    setter.Apply(target, true, null);
                foreach (var trigger in style.Triggers)
                    trigger.AttachTo(target);
            }
        }

        internal void Unapply(BindableObject target)
        {
            _targets.Remove(target);
            foreach (var style in Chain().Reverse())
            {
                foreach (var trigger in style.Triggers)
                    trigger.DetachFrom(target);
                foreach (var setter in style.Setters)
                    setter.Unapply(target, true, null);
            }
        }
    }

    [ContentProperty("Setters")]
    public abstract class TriggerBase
    {
        readonly HashSet<BindableObject> _active = new HashSet<BindableObject>();

        protected TriggerBase(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public bool IsSealed { get; private set; }

        internal abstract void AttachTo(BindableObject target);
        internal abstract void DetachFrom(BindableObject target);

        // Applies the setters while the condition holds, reverts them when it stops holding.
        internal void Update(BindableObject target, bool holds)
        {
            IsSealed = true;
            if (holds && _active.Add(target))
            {
                foreach (var setter in Setters)
                    setter.Apply(target, false, setter);
            }
            else if (!holds && _active.Remove(target))
            {
                foreach (var setter in Setters)
                    setter.Unapply(target, false, setter);
            }
        }

        // A condition value written in XAML (a string) compared as the type of the actual value.
        internal static bool Matches(object actual, object expected)
        {
            if (Equals(actual, expected))
                return true;
            if (actual == null || expected == null)
                return false;
            return BindingExpression.TryConvert(expected, actual.GetType(), out var converted) && Equals(actual, converted);
        }
    }

    public sealed class Trigger : TriggerBase
    {
        readonly Dictionary<BindableObject, System.ComponentModel.PropertyChangedEventHandler> _handlers =
            new Dictionary<BindableObject, System.ComponentModel.PropertyChangedEventHandler>();

        public Trigger() : base(null)
        {
        }

        public Trigger(Type targetType) : base(targetType)
        {
        }

        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal override void AttachTo(BindableObject target)
        {
            if (Property == null || _handlers.ContainsKey(target))
                return;
            System.ComponentModel.PropertyChangedEventHandler handler = (s, e) =>
            {
                if (e.PropertyName == Property.PropertyName || string.IsNullOrEmpty(e.PropertyName))
                    Update(target, Matches(target.GetValue(Property), Value));
            };
            _handlers[target] = handler;
            target.PropertyChanged += handler;
            Update(target, Matches(target.GetValue(Property), Value));
        }

        internal override void DetachFrom(BindableObject target)
        {
            if (!_handlers.TryGetValue(target, out var handler))
                return;
            target.PropertyChanged -= handler;
            _handlers.Remove(target);
            Update(target, false);
        }
    }

    public sealed class DataTrigger : TriggerBase
    {
        readonly BindableProperty _bound;
        readonly HashSet<BindableObject> _targets = new HashSet<BindableObject>();

        public DataTrigger() : this(null)
        {
        }

        public DataTrigger(Type targetType) : base(targetType)
        {
            _bound = BindableProperty.CreateAttached("DataTriggerValue", typeof(object), typeof(DataTrigger), null,
                propertyChanged: (b, o, n) =>
                {
                    if (_targets.Contains(b))
                        Update(b, Matches(n, Value));
                });
        }

        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void AttachTo(BindableObject target)
        {
            if (Binding == null || !_targets.Add(target))
                return;
            target.SetBinding(_bound, Binding);
            Update(target, Matches(target.GetValue(_bound), Value));
        }

        internal override void DetachFrom(BindableObject target)
        {
            if (!_targets.Remove(target))
                return;
            target.RemoveBinding(_bound);
            target.ClearValue(_bound);
            Update(target, false);
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            HandlerType = handler;
            TargetType = target;
        }

        /// <summary>
        /// The supportedVisuals argument is dropped in this stub, whereas Xamarin.Forms keeps it in
        /// the attribute's SupportedVisuals property.
        /// </summary>
        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : this(handler, target)
        {
        }

        public Type HandlerType { get; }
        public Type TargetType { get; }
    }
}

namespace Xamarin.Forms.Internals
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;

        public PreserveAttribute(bool allMembers, bool conditional)
        {
            AllMembers = allMembers;
            Conditional = conditional;
        }

        public PreserveAttribute()
        {
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public interface IConfigPlatform
    {
    }

    public sealed class Android : IConfigPlatform
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    public enum WindowSoftInputModeAdjust
    {
        Pan,
        Resize,
        Unspecified
    }
}
