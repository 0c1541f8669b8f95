// Stand-in for Xamarin.Forms: the string-to-value conversions of XAML attributes, setters and bindings.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Internals
{
    public static class ValueConverter
    {
        /// <summary>Converts a value (mostly a XAML string) to the given type; throws FormatException/InvalidCastException when it cannot.</summary>
        public static object Convert(object value, Type targetType)
        {
            if (targetType == null)
                throw new ArgumentNullException(nameof(targetType));
            if (value == null)
                return null;
            if (targetType.IsInstanceOfType(value))
                return value;
            var underlying = Nullable.GetUnderlyingType(targetType);
            if (underlying != null)
            {
                if (value is string empty && empty.Trim().Length == 0)
                    return null;
                return Convert(value, underlying);
            }
            var implicitOp = FindImplicit(value.GetType(), targetType);
            if (implicitOp != null && !(value is string))
                return implicitOp.Invoke(null, new[] { value });
            if (value is string s)
                return FromString(s, targetType);
            if (targetType == typeof(string))
                return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            if (targetType.IsEnum)
                return Enum.ToObject(targetType, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(targetType))
                return System.Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
            if (targetType == typeof(Thickness) && IsNumber(value))
                return new Thickness(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
            if (targetType == typeof(GridLength) && IsNumber(value))
                return new GridLength(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
            throw new InvalidCastException($"Cannot convert \"{value}\" ({value.GetType().FullName}) into {targetType.FullName}");
        }

        static bool IsNumber(object value) =>
            value is double || value is float || value is int || value is long || value is decimal || value is short || value is uint;

        static MethodInfo FindImplicit(Type from, Type to)
        {
            foreach (var t in new[] { to, from })
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if (m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from))
                        return m;
            return null;
        }

        static object FromString(string s, Type targetType)
        {
            var text = s.Trim();
            var inv = CultureInfo.InvariantCulture;
            if (targetType == typeof(string) || targetType == typeof(object))
                return s;
            if (targetType == typeof(bool))
                return bool.Parse(text);
            if (targetType == typeof(double))
            {
                // Any double target takes a NamedSize name here, such as "Large", and turns it
                // into a size through Device.GetNamedSize. In Xamarin.Forms only properties that
                // carry the font-size converter, such as FontSize, take these names, so a plain
                // double such as WidthRequest set to "Large" fails there but converts in this
                // stub.
                if (Enum.TryParse(text, false, out NamedSize named) && !char.IsDigit(text[0]))
                    return Device.GetNamedSize(named, (Type)null);
                return double.Parse(text, NumberStyles.Float, inv);
            }
            if (targetType.IsEnum)
                return ParseEnum(text, targetType);
            if (targetType == typeof(Color))
                return ToColor(text);
            if (targetType == typeof(Thickness))
                return ToThickness(text);
            if (targetType == typeof(GridLength))
                return ToGridLength(text);
            if (targetType == typeof(LayoutOptions))
            {
                var field = typeof(LayoutOptions).GetField(text.Replace("LayoutOptions.", ""), BindingFlags.Public | BindingFlags.Static);
                if (field == null)
                    throw new FormatException($"Cannot convert \"{s}\" into LayoutOptions");
                return field.GetValue(null);
            }
            if (targetType == typeof(Keyboard))
            {
                var prop = typeof(Keyboard).GetProperty(text.Replace("Keyboard.", ""), BindingFlags.Public | BindingFlags.Static);
                if (prop == null)
                    throw new FormatException($"Cannot convert \"{s}\" into Keyboard");
                return prop.GetValue(null);
            }
            if (targetType == typeof(Easing))
            {
                var field = typeof(Easing).GetField(text.Replace("Easing.", ""), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (field == null)
                    throw new FormatException($"Cannot convert \"{s}\" into Easing");
                return field.GetValue(null);
            }
            if (targetType == typeof(ImageSource))
                return text.Length == 0 ? null : (ImageSource)text;
            if (targetType == typeof(FileImageSource))
                return text.Length == 0 ? null : (FileImageSource)text;
            if (targetType == typeof(TimeSpan))
                return TimeSpan.Parse(text, inv);
            if (targetType == typeof(DateTime))
                return DateTime.Parse(text, inv);
            if (targetType == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (targetType == typeof(Type))
                return Type.GetType(text, true);
            if (targetType == typeof(Point))
            {
                var p = Numbers(text);
                return new Point(p[0], p[1]);
            }
            if (targetType == typeof(Rectangle))
            {
                var r = Numbers(text);
                return new Rectangle(r[0], r[1], r[2], r[3]);
            }
            if (targetType == typeof(char))
                return text[0];
            if (typeof(IConvertible).IsAssignableFrom(targetType))
                return System.Convert.ChangeType(text, targetType, inv);
            var op = FindImplicit(typeof(string), targetType);
            if (op != null)
                return op.Invoke(null, new object[] { s });
            throw new InvalidCastException($"Cannot convert \"{s}\" into {targetType.FullName}");
        }

        static object ParseEnum(string text, Type enumType)
        {
            var parts = text.Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
            if (parts.Length == 1)
                return Enum.Parse(enumType, parts[0].Substring(parts[0].LastIndexOf('.') + 1), true);
            long flags = 0;
            foreach (var part in parts)
                flags |= System.Convert.ToInt64(Enum.Parse(enumType, part, true));
            return Enum.ToObject(enumType, flags);
        }

        static double[] Numbers(string text) =>
            text.Split(',').Select(p => double.Parse(p.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();

        static Color ToColor(string text)
        {
            if (text.StartsWith("#"))
                return Color.FromHex(text);
            var name = text.Replace("Color.", "");
            if (name.Equals("Default", StringComparison.OrdinalIgnoreCase))
                return Color.Default;
            var member = typeof(Color).GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (member != null)
                return (Color)member.GetValue(null);
            if (name.All(Uri.IsHexDigit) && (name.Length == 3 || name.Length == 4 || name.Length == 6 || name.Length == 8))
                return Color.FromHex(name);
            throw new FormatException($"Cannot convert \"{text}\" into Color");
        }

        static Thickness ToThickness(string text)
        {
            var n = Numbers(text);
            switch (n.Length)
            {
                case 1: return new Thickness(n[0]);
                case 2: return new Thickness(n[0], n[1]);
                case 4: return new Thickness(n[0], n[1], n[2], n[3]);
                default: throw new FormatException($"Cannot convert \"{text}\" into Thickness");
            }
        }

        static GridLength ToGridLength(string text)
        {
            if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                return GridLength.Auto;
            if (text == "*")
                return GridLength.Star;
            if (text.EndsWith("*"))
                return new GridLength(double.Parse(text.Substring(0, text.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }
}
