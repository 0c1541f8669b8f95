// Stand-in for Xamarin.Forms.Xaml: the built-in markup extensions (Binding, StaticResource, x:Static, x:Reference, x:Null, x:Type).
using System;
using System.Reflection;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    [ContentProperty("Path")]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = ".";
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            // Only these six properties reach the Binding. The Xamarin.Forms extension also has
            // UpdateSourceEventName, TargetNullValue and FallbackValue and copies them onto the
            // Binding; those three cannot be set from XAML against this stub.
            return new Binding(string.IsNullOrEmpty(Path) ? "." : Path, Mode, Converter, ConverterParameter, StringFormat, Source);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }

    [ContentProperty("Key")]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
                throw new XamlParseException("StaticResource: no Key given", LineInfo(serviceProvider));
            var context = serviceProvider?.GetService(typeof(XamlContext)) as XamlContext;
            if (context != null && context.TryFindResource(Key, out var value))
                return value;
            var resources = Application.Current?.Resources;
            if (resources != null && resources.TryGetValue(Key, out var appValue))
                return appValue;
            throw new XamlParseException("StaticResource not found for key " + Key, LineInfo(serviceProvider));
        }

        internal static IXmlLineInfo LineInfo(IServiceProvider serviceProvider)
        {
            return (serviceProvider?.GetService(typeof(IXmlLineInfoProvider)) as IXmlLineInfoProvider)?.XmlLineInfo;
        }
    }

    [ContentProperty("Member")]
    public class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var resolver = serviceProvider?.GetService(typeof(IXamlTypeResolver)) as IXamlTypeResolver;
            int dot = Member == null ? -1 : Member.LastIndexOf('.');
            if (resolver == null || dot <= 0)
                throw new XamlParseException("x:Static: cannot resolve " + Member, StaticResourceExtension.LineInfo(serviceProvider));
            var type = resolver.Resolve(Member.Substring(0, dot), serviceProvider);
            var name = Member.Substring(dot + 1);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var field = type.GetField(name, flags);
            if (field != null)
                return field.GetValue(null);
            var property = type.GetProperty(name, flags);
            if (property != null)
                return property.GetValue(null);
            throw new XamlParseException("x:Static: no static member " + Member, StaticResourceExtension.LineInfo(serviceProvider));
        }
    }

    [ContentProperty("Name")]
    public class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var provider = serviceProvider?.GetService(typeof(IReferenceProvider)) as IReferenceProvider;
            var value = provider?.FindByName(Name);
            if (value == null)
                throw new XamlParseException("x:Reference: can not find any object named " + Name, StaticResourceExtension.LineInfo(serviceProvider));
            return value;
        }
    }

    public class NullExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return null;
        }
    }

    [ContentProperty("TypeName")]
    public class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }

        public Type ProvideValue(IServiceProvider serviceProvider)
        {
            var resolver = serviceProvider?.GetService(typeof(IXamlTypeResolver)) as IXamlTypeResolver;
            if (resolver == null)
                throw new XamlParseException("x:Type: no type resolver", StaticResourceExtension.LineInfo(serviceProvider));
            return resolver.Resolve(TypeName, serviceProvider);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
