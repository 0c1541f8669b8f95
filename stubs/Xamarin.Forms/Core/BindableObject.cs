// Stand-in for Xamarin.Forms: bindable objects and bindable properties (headless).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime
    }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    public sealed class BindableProperty
    {
        public static readonly object UnsetValue = new object();

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; internal set; }
        public bool IsAttached { get; }

        internal ValidateValueDelegate ValidateValue;
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal BindingPropertyChangingDelegate PropertyChanging;
        internal CoerceValueDelegate CoerceValue;
        internal CreateDefaultValueDelegate DefaultValueCreator;

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool attached)
        {
            // Only a null name or return type is rejected here. Xamarin.Forms also throws
            // ArgumentNullException for a null declaringType, which this stub accepts and stores.
            if (propertyName == null)
                throw new ArgumentNullException(nameof(propertyName));
            if (returnType == null)
                throw new ArgumentNullException(nameof(returnType));
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue))
                defaultValue = Internals.ValueConverter.Convert(defaultValue, returnType);
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
            IsAttached = attached;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true);
        }

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            var p = new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);
            p.IsReadOnly = true;
            return new BindablePropertyKey(p);
        }

        public override string ToString() => PropertyName;
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property)
        {
            BindableProperty = property;
        }

        public BindableProperty BindableProperty { get; }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), null, BindingMode.OneWay, null, (b, o, n) => b.BindingContextPropertyChanged());

        // Value layers of one property: triggers over local (incl. bindings and inherited BindingContext) over style over default.
        internal sealed class Slot
        {
            public bool HasLocal;
            public object Local;
            public bool Inherited;
            public bool HasStyle;
            public object Style;
            public List<KeyValuePair<object, object>> Triggered;
            public BindingExpression Binding;
            public bool HasDefault;
            public object Default;
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot GetSlot(BindableProperty property, bool create)
        {
            if (!_slots.TryGetValue(property, out var slot) && create)
            {
                slot = new Slot();
                _slots[property] = slot;
            }
            return slot;
        }

        object Effective(BindableProperty property, Slot slot)
        {
            if (slot != null)
            {
                if (slot.Triggered != null && slot.Triggered.Count > 0)
                    return slot.Triggered[slot.Triggered.Count - 1].Value;
                if (slot.HasLocal)
                    return slot.Local;
                if (slot.HasStyle)
                    return slot.Style;
                if (slot.HasDefault)
                    return slot.Default;
            }
            if (property.DefaultValueCreator != null)
            {
                slot = slot ?? GetSlot(property, true);
                slot.Default = property.DefaultValueCreator(this);
                slot.HasDefault = true;
                return slot.Default;
            }
            return property.DefaultValue;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            return Effective(property, GetSlot(property, false));
        }

        public bool IsSet(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            return slot != null && (slot.HasLocal || slot.HasStyle);
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            if (property.IsReadOnly)
                throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            SetValueFromUser(property, value);
        }

        public void SetValue(BindablePropertyKey propertyKey, object value)
        {
            if (propertyKey == null)
                throw new ArgumentNullException(nameof(propertyKey));
            SetValueFromUser(propertyKey.BindableProperty, value);
        }

        void SetValueFromUser(BindableProperty property, object value)
        {
            var slot = GetSlot(property, true);
            var binding = slot.Binding;
            if (binding != null && (binding.Mode == BindingMode.OneWay || binding.Mode == BindingMode.OneTime))
            {
                RemoveBinding(property);
                binding = null;
            }
            SetLocal(property, value, false, binding == null ? null : (Action)binding.PushToSource);
        }

        internal void SetValueFromBinding(BindableProperty property, object value)
        {
            SetLocal(property, value, false);
        }

        // Returns true when the effective value changed.
        internal bool SetLocal(BindableProperty property, object value, bool inherited, Action beforeNotify = null)
        {
            value = Coerce(property, value);
            var slot = GetSlot(property, true);
            return Change(property, slot, () =>
            {
                slot.HasLocal = true;
                slot.Local = value;
                slot.Inherited = inherited;
            }, beforeNotify);
        }

        object Coerce(BindableProperty property, object value)
        {
            if (value != null && !property.ReturnType.IsInstanceOfType(value))
                value = Internals.ValueConverter.Convert(value, property.ReturnType);
            if (value == null && property.ReturnType.IsValueType && Nullable.GetUnderlyingType(property.ReturnType) == null)
                value = property.DefaultValue;
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);
            return value;
        }

        /// <summary>
        /// Unlike Xamarin.Forms, this stub stores the new value before the PropertyChanging
        /// delegate and event are raised. Xamarin.Forms raises them while the old value is still in
        /// place. Handlers here that read the property during PropertyChanging therefore already
        /// get the new value.
        /// </summary>
        internal bool Change(BindableProperty property, Slot slot, Action mutate, Action beforeNotify = null)
        {
            var old = Effective(property, slot);
            mutate();
            var now = Effective(property, slot);
            if (Equals(old, now))
                return false;
            property.PropertyChanging?.Invoke(this, old, now);
            OnPropertyChanging(property.PropertyName);
            beforeNotify?.Invoke();
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, now);
            return true;
        }

        public void ClearValue(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot == null || !slot.HasLocal)
                return;
            Change(property, slot, () =>
            {
                slot.HasLocal = false;
                slot.Local = null;
                slot.Inherited = false;
            });
        }

        public void ClearValue(BindablePropertyKey propertyKey) => ClearValue(propertyKey.BindableProperty);

        internal void SetStyleValue(BindableProperty property, object value, bool set)
        {
            if (set)
                value = Coerce(property, value);
            var slot = GetSlot(property, true);
            Change(property, slot, () =>
            {
                slot.HasStyle = set;
                slot.Style = set ? value : null;
            });
        }

        internal void SetTriggerValue(BindableProperty property, object key, object value, bool set)
        {
            if (set)
                value = Coerce(property, value);
            var slot = GetSlot(property, true);
            Change(property, slot, () =>
            {
                var list = slot.Triggered ?? (slot.Triggered = new List<KeyValuePair<object, object>>());
                list.RemoveAll(kv => kv.Key == key);
                if (set)
                    list.Add(new KeyValuePair<object, object>(key, value));
            });
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null)
                throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));
            RemoveBinding(targetProperty);
            // Only a Binding is accepted. Xamarin.Forms takes any BindingBase here, including
            // typed bindings, but in this stub any other BindingBase subclass fails this cast with
            // an InvalidCastException.
            var expression = new BindingExpression((Binding)binding, this, targetProperty);
            GetSlot(targetProperty, true).Binding = expression;
            expression.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot?.Binding == null)
                return;
            slot.Binding.Detach();
            slot.Binding = null;
        }

        internal BindingBase GetBinding(BindableProperty property) => GetSlot(property, false)?.Binding?.Binding;

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            var slot = bindable.GetSlot(BindingContextProperty, true);
            if (slot.HasLocal && !slot.Inherited)
                return;
            bindable.SetLocal(BindingContextProperty, value, true);
        }

        void BindingContextPropertyChanged()
        {
            foreach (var slot in new List<Slot>(_slots.Values))
                if (slot.Binding != null && slot.Binding.UsesBindingContext)
                    slot.Binding.Apply();
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        protected void UnapplyBindings()
        {
            foreach (var slot in _slots.Values)
                slot.Binding?.Detach();
        }

        protected void ApplyBindings()
        {
            foreach (var slot in new List<Slot>(_slots.Values))
                slot.Binding?.Apply();
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
        {
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
        }
    }
}
