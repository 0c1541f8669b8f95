// Stand-in for Xamarin.Forms: bindings and the binding engine (headless).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    // One binding applied to one target property: follows the path, listens along it, pushes back for TwoWay.
    internal sealed class BindingExpression
    {
        readonly BindableObject _target;
        readonly BindableProperty _property;
        readonly string[] _parts;
        readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> _subscriptions =
            new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
        bool _pushing;
        bool _detached;
        bool _appliedOnce;

        public BindingExpression(Binding binding, BindableObject target, BindableProperty property)
        {
            Binding = binding;
            _target = target;
            _property = property;
            var path = (binding.Path ?? "").Trim();
            // Paths are split only on dots. Unlike Xamarin.Forms, this does not parse indexer
            // segments such as "Items[0]". Such a segment is looked up as a plain property name,
            // fails to resolve, and the binding falls back to FallbackValue or the property
            // default.
            _parts = path.Length == 0 || path == Binding.SelfPath
                ? new string[0]
                : path.Split('.').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
        }

        public Binding Binding { get; }

        public BindingMode Mode => Binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : Binding.Mode;

        public bool UsesBindingContext => Binding.Source == null;

        object Source
        {
            get
            {
                if (Binding.Source != null)
                    return Binding.Source;
                if (_property == BindableObject.BindingContextProperty)
                    return (_target as Element)?.Parent?.BindingContext;
                return _target.BindingContext;
            }
        }

        public void Detach()
        {
            _detached = true;
            Unsubscribe();
        }

        void Unsubscribe()
        {
            foreach (var s in _subscriptions)
                s.Key.PropertyChanged -= s.Value;
            _subscriptions.Clear();
        }

        void Subscribe(object obj, string name)
        {
            if (!(obj is INotifyPropertyChanged npc) || Mode == BindingMode.OneTime)
                return;
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (_pushing || _detached)
                    return;
                if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != name)
                    return;
                if (MainLoop.IsInstalled && !MainLoop.IsMainThread)
                    MainLoop.Post(Apply);
                else
                    Apply();
            };
            npc.PropertyChanged += handler;
            _subscriptions.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(npc, handler));
        }

        // Walks the path from the source; returns false when a link is missing.
        bool Resolve(int count, bool subscribe, out object value)
        {
            value = Source;
            for (var i = 0; i < count; i++)
            {
                if (value == null)
                    return false;
                if (subscribe)
                    Subscribe(value, _parts[i]);
                var prop = FindProperty(value.GetType(), _parts[i]);
                if (prop == null || !prop.CanRead)
                    return false;
                value = prop.GetValue(value);
            }
            return Source != null;
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0)
                    return p;
            }
            foreach (var i in type.GetInterfaces())
            {
                var p = i.GetProperty(name);
                if (p != null)
                    return p;
            }
            return null;
        }

        public void Apply()
        {
            if (_detached)
                return;
            Unsubscribe();
            var mode = Mode;
            if (mode == BindingMode.OneTime && _appliedOnce)
                return;
            var ok = Resolve(_parts.Length, true, out var value);
            if (mode == BindingMode.OneWayToSource)
            {
                if (ok || _parts.Length > 0)
                    PushToSource();
                return;
            }
            _appliedOnce = true;
            object result;
            if (!ok)
                result = Binding.FallbackValue ?? _property.DefaultValue;
            else
            {
                if (Binding.Converter != null)
                    value = Binding.Converter.Convert(value, _property.ReturnType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
                if (value == null && Binding.TargetNullValue != null)
                    value = Binding.TargetNullValue;
                if (Binding.StringFormat != null && value != null)
                    value = string.Format(Binding.StringFormat, value);
                if (!TryConvert(value, _property.ReturnType, out result))
                    return;
            }
            _target.SetValueFromBinding(_property, result);
        }

        internal static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (value == null || type.IsInstanceOfType(value))
                return true;
            try
            {
                result = ValueConverter.Convert(value, type);
                return result == null || type.IsInstanceOfType(result) || Nullable.GetUnderlyingType(type) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void PushToSource()
        {
            var mode = Mode;
            if ((mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource) || _parts.Length == 0 || _detached)
                return;
            if (!Resolve(_parts.Length - 1, false, out var owner) || owner == null)
                return;
            var prop = FindProperty(owner.GetType(), _parts[_parts.Length - 1]);
            if (prop == null || !prop.CanWrite)
                return;
            var value = _target.GetValue(_property);
            if (Binding.Converter != null)
                value = Binding.Converter.ConvertBack(value, prop.PropertyType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (!TryConvert(value, prop.PropertyType, out var converted))
                return;
            if (converted == null && prop.PropertyType.IsValueType && Nullable.GetUnderlyingType(prop.PropertyType) == null)
                return;
            if (Equals(prop.GetValue(owner), converted))
                return;
            _pushing = true;
            try
            {
                prop.SetValue(owner, converted);
            }
            finally
            {
                _pushing = false;
            }
        }
    }
}
