// Stand-in for Xamarin.Forms.Xaml: the runtime XAML loader (LoadFromXaml) that builds the element tree onto the root object.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var resource = XamlContext.FindResource(callingType);
            XamlContext.Load(view, resource.Value, resource.Key, callingType.Assembly);
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            XamlContext.Load(view, xaml, "XAML of " + view.GetType().FullName, view.GetType().Assembly);
            return view;
        }
    }

    // One build run (a page's XAML or one DataTemplate content): name scope, the objects being built, deferred references.
    internal sealed class XamlContext
    {
        internal const string FormsUri = "http://xamarin.com/schemas/2014/forms";
        internal const string XUri = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly XNamespace X = XUri;
        static readonly ConcurrentDictionary<Assembly, Dictionary<string, string>> ResourcesByClass = new ConcurrentDictionary<Assembly, Dictionary<string, string>>();
        static readonly ConcurrentDictionary<string, Type> TypeCache = new ConcurrentDictionary<string, Type>();
        /// <summary>
        /// x:Arguments and x:FactoryMethod are not in this list, so Fill rejects them as
        /// unsupported directives, whereas Xamarin.Forms builds objects from them. Of the listed
        /// directives, only x:Name, x:Key and x:TypeArguments are acted on, and the rest are
        /// accepted and ignored.
        /// </summary>
        static readonly string[] XamlDirectives = { "Class", "Name", "Key", "TypeArguments", "FieldModifier", "ClassModifier", "DataType" };

        readonly string _resource;
        readonly object _root;
        readonly Assembly _assembly;
        readonly Scope _scope;
        List<object> _parents;
        readonly List<Action> _deferred = new List<Action>();
        bool _runningDeferred;

        sealed class Scope
        {
            public readonly Dictionary<string, object> Names = new Dictionary<string, object>();
            public readonly NameScope FormsScope = new NameScope();
            public Scope Parent;
        }

        XamlContext(string resource, object root, Assembly assembly, Scope parentScope, List<object> parents)
        {
            _resource = resource;
            _root = root;
            _assembly = assembly;
            _scope = new Scope { Parent = parentScope };
            _parents = parents;
        }

        internal static KeyValuePair<string, string> FindResource(Type callingType)
        {
            var assembly = callingType.Assembly;
            var map = ResourcesByClass.GetOrAdd(assembly, a =>
            {
                var result = new Dictionary<string, string>();
                foreach (var name in a.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                {
                    using (var stream = a.GetManifestResourceStream(name))
                    using (var reader = XmlReader.Create(stream))
                    {
                        reader.MoveToContent();
                        var cls = reader.GetAttribute("Class", XUri);
                        if (cls != null)
                            result[cls] = name;
                    }
                }
                return result;
            });
            if (!map.TryGetValue(callingType.FullName, out var resource))
                throw new XamlParseException("No embedded XAML resource with x:Class=\"" + callingType.FullName + "\" in " + assembly.GetName().Name, null);
            using (var stream = assembly.GetManifestResourceStream(resource))
            using (var reader = new StreamReader(stream))
                return new KeyValuePair<string, string>(resource, reader.ReadToEnd());
        }

        internal static void Load(object root, string xaml, string resource, Assembly assembly)
        {
            XDocument doc;
            try
            {
                doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            }
            catch (XmlException ex)
            {
                throw new XamlParseException(resource + ": " + ex.Message, new LineInfo(ex.LineNumber, ex.LinePosition), ex);
            }
            var context = new XamlContext(resource, root, assembly, null, new List<object>());
            var rootType = context.ResolveElementType(doc.Root);
            if (!rootType.IsInstanceOfType(root))
                throw context.Error(doc.Root, "the root element " + rootType.FullName + " does not match " + root.GetType().FullName);
            if (root is BindableObject bindable)
                NameScope.SetNameScope(bindable, context._scope.FormsScope);
            context.Fill(root, doc.Root, null);
            context.RunDeferred();
        }

        sealed class LineInfo : IXmlLineInfo
        {
            public LineInfo(int line, int position)
            {
                LineNumber = line;
                LinePosition = position;
            }

            public int LineNumber { get; }
            public int LinePosition { get; }
            public bool HasLineInfo() => true;
        }

        XamlParseException Error(IXmlLineInfo where, string message, Exception inner = null)
        {
            return new XamlParseException(_resource + ": " + message, where, inner);
        }

        Exception Wrap(IXmlLineInfo where, Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            if (ex is XamlParseException xpe)
                return xpe.UnformattedMessage.StartsWith(_resource + ": ", StringComparison.Ordinal) ? xpe : Error(xpe.XmlInfo ?? where, xpe.UnformattedMessage, xpe);
            return Error(where, ex.Message, ex);
        }

        void RunDeferred()
        {
            _runningDeferred = true;
            foreach (var action in _deferred)
                action();
            _deferred.Clear();
        }

        // ---------- names and resources ----------

        void RegisterName(string name, object value, XElement element)
        {
            if (_scope.Names.ContainsKey(name))
                throw Error(element, "an element with the name \"" + name + "\" already exists in this NameScope");
            _scope.Names[name] = value;
            _scope.FormsScope.RegisterName(name, value);
            if (value is Element el)
                el.XName = name;
        }

        internal object FindByName(string name)
        {
            for (var scope = _scope; scope != null; scope = scope.Parent)
                if (scope.Names.TryGetValue(name, out var value))
                    return value;
            return null;
        }

        internal bool TryFindResource(string key, out object value)
        {
            for (int i = _parents.Count - 1; i >= 0; i--)
            {
                var parent = _parents[i];
                var dictionary = parent as ResourceDictionary;
                if (dictionary == null)
                {
                    var property = parent.GetType().GetProperty("Resources", BindingFlags.Public | BindingFlags.Instance);
                    if (property != null && typeof(ResourceDictionary).IsAssignableFrom(property.PropertyType))
                        dictionary = property.GetValue(parent) as ResourceDictionary;
                }
                if (dictionary != null && dictionary.TryGetValue(key, out value))
                    return true;
            }
            value = null;
            return false;
        }

        // ---------- types ----------

        internal Type ResolveElementType(XElement element)
        {
            Type[] typeArguments = null;
            var args = element.Attribute(X + "TypeArguments")?.Value;
            if (args != null)
                typeArguments = args.Split(',').Select(a => ResolveTypeName(a.Trim(), element, false)).ToArray();
            return ResolveType(element.Name.Namespace, element.Name.LocalName, element, false, typeArguments)
                ?? throw Error(element, "Type " + element.Name.LocalName + " not found in xmlns " + element.Name.NamespaceName);
        }

        internal Type ResolveTypeName(string qualified, XElement element, bool extension)
        {
            int colon = qualified.IndexOf(':');
            XNamespace ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            if (ns == null)
                throw Error(element, "Undeclared xmlns prefix in " + qualified);
            var name = colon < 0 ? qualified : qualified.Substring(colon + 1);
            return ResolveType(ns, name, element, extension, null)
                ?? throw Error(element, "Type " + name + " not found in xmlns " + ns.NamespaceName);
        }

        Type ResolveType(XNamespace ns, string name, XElement element, bool extension, Type[] typeArguments)
        {
            var clrName = typeArguments == null ? name : name + "`" + typeArguments.Length;
            var key = ns.NamespaceName + "|" + clrName + "|" + extension + "|" + _assembly.FullName;
            var type = TypeCache.GetOrAdd(key, k => LookupType(ns.NamespaceName, clrName, extension));
            if (type != null && typeArguments != null)
                type = type.MakeGenericType(typeArguments);
            return type;
        }

        Type LookupType(string uri, string name, bool extension)
        {
            var forms = typeof(XamlContext).Assembly;
            var candidates = new List<KeyValuePair<Assembly, string>>();
            if (uri == XUri)
            {
                var primitive = Type.GetType("System." + name);
                if (!extension && primitive != null && (primitive.IsPrimitive || primitive == typeof(string) || primitive == typeof(object)
                    || primitive == typeof(decimal) || primitive == typeof(TimeSpan) || primitive == typeof(DateTime) || primitive == typeof(Uri)))
                    return primitive;
                candidates.Add(new KeyValuePair<Assembly, string>(forms, "Xamarin.Forms.Xaml"));
            }
            else if (uri == FormsUri)
            {
                // The forms URI is looked up only in the namespaces Xamarin.Forms and
                // Xamarin.Forms.Xaml of this one assembly, and any other non-clr-namespace URI
                // yields no type. Xamarin.Forms maps xmlns URIs to CLR namespaces through
                // XmlnsDefinition attributes on the assemblies it searches.
                candidates.Add(new KeyValuePair<Assembly, string>(forms, "Xamarin.Forms"));
                candidates.Add(new KeyValuePair<Assembly, string>(forms, "Xamarin.Forms.Xaml"));
            }
            else if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string clrNamespace = null, assemblyName = null;
                foreach (var part in uri.Substring("clr-namespace:".Length).Split(';'))
                {
                    if (part.StartsWith("assembly=", StringComparison.Ordinal))
                        assemblyName = part.Substring("assembly=".Length).Trim();
                    else if (clrNamespace == null)
                        clrNamespace = part.Trim();
                }
                var named = assemblyName == null ? null : FindAssembly(assemblyName);
                foreach (var assembly in new[] { named, _assembly, forms }.Where(a => a != null).Distinct())
                    candidates.Add(new KeyValuePair<Assembly, string>(assembly, clrNamespace));
            }
            else
                return null;
            foreach (var suffix in extension ? new[] { "Extension", "" } : new[] { "", "Extension" })
            {
                foreach (var candidate in candidates)
                {
                    var type = candidate.Key.GetType(candidate.Value + "." + name + suffix);
                    if (type != null)
                        return type;
                }
            }
            return null;
        }

        static Assembly FindAssembly(string name)
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null)
                return loaded;
            try
            {
                return Assembly.Load(new AssemblyName(name));
            }
            catch (Exception)
            {
                return null;
            }
        }

        // ---------- objects ----------

        object CreateValue(XElement element, object target, object targetProperty)
        {
            var type = ResolveElementType(element);
            if (type == typeof(DataTemplate))
                return CreateTemplate(element);
            if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(TimeSpan) || type == typeof(DateTime))
                return ConvertTo(element.Value.Trim(), type, element, null);
            var value = Instantiate(type, element, out var consumed);
            Fill(value, element, consumed);
            if (value is IMarkupExtension extension)
            {
                try
                {
                    return extension.ProvideValue(new Services(this, element, target, targetProperty));
                }
                catch (Exception ex)
                {
                    throw Wrap(element, ex);
                }
            }
            return value;
        }

        object Instantiate(Type type, XElement element, out HashSet<XAttribute> consumed)
        {
            consumed = null;
            var attributes = element.Attributes().Where(a => a.Name.Namespace == XNamespace.None).ToList();
            try
            {
                foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
                {
                    var parameters = ctor.GetParameters();
                    if (parameters.Length == 0)
                        return ctor.Invoke(null);
                    var matched = parameters.Select(p => attributes.FirstOrDefault(a => string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToArray();
                    if (matched.Any(a => a == null))
                        continue;
                    bool needed = matched.Any(a => FindProperty(type, a.Name.LocalName)?.CanWrite != true);
                    if (!needed && type.GetConstructor(Type.EmptyTypes) != null)
                        continue;
                    consumed = new HashSet<XAttribute>(matched);
                    var args = parameters.Select((p, i) => ConvertTo(matched[i].Value, p.ParameterType, element, null)).ToArray();
                    return ctor.Invoke(args);
                }
            }
            catch (Exception ex)
            {
                throw Wrap(element, ex);
            }
            throw Error(element, "No usable constructor for " + type.FullName);
        }

        DataTemplate CreateTemplate(XElement element)
        {
            var content = element.Elements().ToList();
            if (content.Count != 1)
                throw Error(element, "a DataTemplate needs exactly one content element");
            var parents = _parents.ToList();
            var scope = _scope;
            return new DataTemplate(() =>
            {
                var context = new XamlContext(_resource, _root, _assembly, scope, parents.ToList());
                var value = context.CreateValue(content[0], null, null);
                if (value is BindableObject bindable)
                    NameScope.SetNameScope(bindable, context._scope.FormsScope);
                context.RunDeferred();
                return value;
            });
        }

        void Fill(object target, XElement element, HashSet<XAttribute> consumed)
        {
            _parents.Add(target);
            try
            {
                var name = element.Attribute(X + "Name");
                if (name != null)
                    RegisterName(name.Value, target, element);
                foreach (var attribute in element.Attributes())
                {
                    if (attribute.IsNamespaceDeclaration || (consumed != null && consumed.Contains(attribute)))
                        continue;
                    if (attribute.Name.Namespace == X)
                    {
                        if (!XamlDirectives.Contains(attribute.Name.LocalName))
                            throw Error(attribute, "unsupported directive x:" + attribute.Name.LocalName);
                        continue;
                    }
                    ApplyAttribute(target, element, attribute);
                }
                foreach (var node in element.Nodes())
                {
                    if (node is XElement child)
                    {
                        var local = child.Name.LocalName;
                        int dot = local.IndexOf('.');
                        if (dot > 0)
                        {
                            var owner = ResolveType(child.Name.Namespace, local.Substring(0, dot), child, false, null)
                                ?? throw Error(child, "Type " + local.Substring(0, dot) + " not found in xmlns " + child.Name.NamespaceName);
                            ApplyPropertyElement(target, child, owner, local.Substring(dot + 1));
                        }
                        else
                            AddContent(target, element, child);
                    }
                    else if (node is XText text && !string.IsNullOrWhiteSpace(text.Value))
                    {
                        var property = ContentPropertyName(target.GetType())
                            ?? throw Error(element, target.GetType().Name + " has no content property for text");
                        SetMember(target, property, text.Value.Trim(), true, element);
                    }
                }
            }
            finally
            {
                _parents.RemoveAt(_parents.Count - 1);
            }
        }

        void ApplyAttribute(object target, XElement element, XAttribute attribute)
        {
            try
            {
                var local = attribute.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot > 0)
                {
                    var ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                    var owner = ResolveType(ns, local.Substring(0, dot), element, false, null)
                        ?? throw Error(attribute, "Type " + local.Substring(0, dot) + " not found in xmlns " + ns.NamespaceName);
                    SetAttached(target, owner, local.Substring(dot + 1), attribute.Value, true, attribute);
                }
                else if (attribute.Name.Namespace != XNamespace.None)
                    throw Error(attribute, "unexpected attribute " + attribute.Name);
                else
                    SetMember(target, local, attribute.Value, true, attribute);
            }
            catch (Exception ex)
            {
                throw Wrap(attribute, ex);
            }
        }

        void ApplyPropertyElement(object target, XElement propertyElement, Type owner, string property)
        {
            try
            {
                var children = propertyElement.Elements().ToList();
                if (!owner.IsInstanceOfType(target))
                {
                    if (children.Count != 1)
                        throw Error(propertyElement, "an attached property element needs exactly one value");
                    SetAttached(target, owner, property, CreateValue(children[0], target, null), false, propertyElement);
                    return;
                }
                if (children.Count == 0)
                {
                    SetMember(target, property, propertyElement.Value.Trim(), true, propertyElement);
                    return;
                }
                foreach (var child in children)
                    SetOrAdd(target, property, child, children.Count == 1);
            }
            catch (Exception ex)
            {
                throw Wrap(propertyElement, ex);
            }
        }

        void AddContent(object target, XElement element, XElement child)
        {
            try
            {
                var property = ContentPropertyName(target.GetType());
                if (property != null)
                {
                    SetOrAdd(target, property, child, true);
                    return;
                }
                if (!IsCollection(target))
                    throw Error(child, target.GetType().Name + " has no content property");
                AddToCollection(target, CreateValue(child, target, null), child);
            }
            catch (Exception ex)
            {
                throw Wrap(child, ex);
            }
        }

        // A property element's (or the content property's) child: set it when it fits the property, else add it to the collection the property holds.
        void SetOrAdd(object target, string property, XElement child, bool single)
        {
            var type = target.GetType();
            var bindable = FindBindableProperty(type, property);
            var clr = FindProperty(type, property);
            if (bindable == null && clr == null)
                throw Error(child, "No property or bindable property " + property + " on " + type.FullName);
            var propertyType = bindable?.ReturnType ?? clr.PropertyType;
            var targetProperty = (object)bindable ?? clr;
            var value = CreateValue(child, target, targetProperty);
            bool isCollectionProperty = propertyType != typeof(string) && propertyType != typeof(object) && typeof(IEnumerable).IsAssignableFrom(propertyType);
            if (single && (!isCollectionProperty || propertyType.IsInstanceOfType(value)))
            {
                SetMember(target, property, value, false, child);
                return;
            }
            var collection = bindable != null && target is BindableObject bo ? bo.GetValue(bindable) : clr?.GetValue(target);
            if (collection == null)
            {
                if (propertyType.IsAbstract || propertyType.IsInterface || propertyType.GetConstructor(Type.EmptyTypes) == null)
                    throw Error(child, "the collection " + property + " of " + type.Name + " is null");
                collection = Activator.CreateInstance(propertyType);
                SetMember(target, property, collection, false, child);
            }
            AddToCollection(collection, value, child);
        }

        static bool IsCollection(object target)
        {
            return target is IList || target is IDictionary || target.GetType().GetMethods().Any(m => m.Name == "Add" && m.GetParameters().Length == 1);
        }

        void AddToCollection(object collection, object value, XElement child)
        {
            var key = child.Attribute(X + "Key")?.Value;
            var methods = collection.GetType().GetMethods().Where(m => m.Name == "Add").ToList();
            if (key != null)
            {
                var keyed = methods.FirstOrDefault(m => m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType == typeof(string)
                    && m.GetParameters()[1].ParameterType.IsInstanceOfType(value));
                if (keyed == null)
                    throw Error(child, "x:Key used on an item of " + collection.GetType().Name + ", which has no keyed Add");
                keyed.Invoke(collection, new[] { key, value });
                return;
            }
            var add = methods.Where(m => m.GetParameters().Length == 1 && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                .OrderBy(m => m.GetParameters()[0].ParameterType == typeof(object) ? 1 : 0).FirstOrDefault();
            if (add != null)
                add.Invoke(collection, new[] { value });
            else if (collection is IList list)
                list.Add(value);
            else
                throw Error(child, "cannot add a " + value?.GetType().Name + " to " + collection.GetType().Name);
        }

        static string ContentPropertyName(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var attribute = t.GetCustomAttributes(typeof(ContentPropertyAttribute), false).FirstOrDefault() as ContentPropertyAttribute;
                if (attribute != null)
                    return attribute.Name;
            }
            return null;
        }

        // ---------- members ----------

        static BindableProperty FindBindableProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field != null && field.FieldType == typeof(BindableProperty))
                    return (BindableProperty)field.GetValue(null);
            }
            return null;
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property;
            }
            return null;
        }

        void SetAttached(object target, Type owner, string name, object value, bool raw, IXmlLineInfo where)
        {
            var property = FindBindableProperty(owner, name) ?? throw Error(where, "No attached property " + owner.Name + "." + name);
            if (!(target is BindableObject bindable))
                throw Error(where, target.GetType().Name + " can not hold the attached property " + owner.Name + "." + name);
            if (raw && DeferReference((string)value, () => SetAttached(target, owner, name, value, raw, where)))
                return;
            if (raw && IsMarkup((string)value))
                value = EvaluateMarkup((string)value, target, property, where);
            if (value is BindingBase binding)
                bindable.SetBinding(property, binding);
            else
                bindable.SetValue(property, ConvertTo(value, property.ReturnType, where, target.GetType()));
        }

        void SetMember(object target, string name, object value, bool raw, IXmlLineInfo where)
        {
            var type = target.GetType();
            var evt = type.GetEvent(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (evt != null && raw)
            {
                ConnectEvent(target, evt, (string)value, where);
                return;
            }
            var bindable = FindBindableProperty(type, name);
            var clr = FindProperty(type, name);
            if (bindable == null && clr == null)
                throw Error(where, "No property, bindable property, or event found for '" + name + "' on " + type.FullName);
            if (raw && DeferReference((string)value, () => SetMember(target, name, value, raw, where)))
                return;
            if (raw && IsMarkup((string)value))
            {
                value = EvaluateMarkup((string)value, target, (object)bindable ?? clr, where);
                raw = false;
            }
            else if (raw)
                value = Unescape((string)value);
            if (value is BindingBase binding && !(clr != null && clr.PropertyType.IsInstanceOfType(value) && bindable == null))
            {
                if (bindable == null || !(target is BindableObject bo))
                    throw Error(where, "cannot bind " + name + " of " + type.Name + ": not a bindable property");
                bo.SetBinding(bindable, binding);
                return;
            }
            var propertyType = bindable?.ReturnType ?? clr.PropertyType;
            if (propertyType == typeof(object) && value is string && FindProperty(type, "Property")?.GetValue(target) is BindableProperty keyProperty)
                propertyType = keyProperty.ReturnType;
            var converted = ConvertTo(value, propertyType, where, type);
            if (bindable != null && !bindable.IsReadOnly && target is BindableObject bindableTarget)
                bindableTarget.SetValue(bindable, converted);
            else if (clr != null && clr.GetSetMethod(true) != null)
                clr.SetValue(target, converted);
            else
                throw Error(where, "the property " + name + " of " + type.Name + " is read-only");
        }

        void ConnectEvent(object target, EventInfo evt, string handler, IXmlLineInfo where)
        {
            for (var t = _root.GetType(); t != null; t = t.BaseType)
            {
                foreach (var method in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == handler))
                {
                    var d = method.IsStatic ? Delegate.CreateDelegate(evt.EventHandlerType, method, false)
                        : Delegate.CreateDelegate(evt.EventHandlerType, _root, method, false);
                    if (d != null)
                    {
                        evt.AddEventHandler(target, d);
                        return;
                    }
                }
            }
            throw Error(where, "No method " + handler + " with correct signature found on type " + _root.GetType().FullName
                + " for the event " + evt.Name + " (" + evt.EventHandlerType + ")");
        }

        // x:Reference may name an element that comes later in the file: such values are applied once the whole tree is built.
        bool DeferReference(string value, Action apply)
        {
            if (_runningDeferred || !IsMarkup(value) || !value.Contains("x:Reference"))
                return false;
            var parents = _parents.ToList();
            _deferred.Add(() =>
            {
                var saved = _parents;
                _parents = parents;
                try
                {
                    apply();
                }
                finally
                {
                    _parents = saved;
                }
            });
            return true;
        }

        // ---------- conversions ----------

        object ConvertTo(object value, Type type, IXmlLineInfo where, Type targetType)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (value is string text)
            {
                if (type == typeof(Type))
                    return ResolveTypeName(text, ElementOf(where), false);
                if (type == typeof(BindableProperty))
                    return ResolveBindableProperty(text, where);
                // A named size such as Large is accepted here for any double or double? property.
                // Xamarin.Forms converts named sizes only for properties that carry its
                // FontSizeConverter, such as FontSize.
                if ((type == typeof(double) || type == typeof(double?)) && !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                    && Enum.TryParse<NamedSize>(text.Trim(), out var size))
                    return Device.GetNamedSize(size, targetType ?? typeof(Label));
                if (type.IsAssignableFrom(typeof(List<string>)) && type != typeof(object))
                    return text.Split(',').Select(s => s.Trim()).ToList();
            }
            var implicitOp = FindImplicit(value.GetType(), value.GetType(), type) ?? FindImplicit(type, value.GetType(), type);
            if (implicitOp != null)
                return implicitOp.Invoke(null, new[] { value });
            try
            {
                return ValueConverter.Convert(value, type);
            }
            catch (Exception ex)
            {
                throw Error(where, "Cannot convert \"" + value + "\" into " + type.FullName, ex);
            }
        }

        static MethodInfo FindImplicit(Type on, Type from, Type to)
        {
            return on.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit"
                && to.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
        }

        // Setter.Property / Trigger.Property: "Name" against the TargetType of the nearest Trigger or Style, or "prefix:Type.Name" (attached).
        BindableProperty ResolveBindableProperty(string text, IXmlLineInfo where)
        {
            var element = ElementOf(where);
            text = text.Trim();
            int dot = text.LastIndexOf('.');
            Type owner;
            string name;
            if (dot > 0)
            {
                owner = ResolveTypeName(text.Substring(0, dot), element, false);
                name = text.Substring(dot + 1);
            }
            else
            {
                var targetType = element.AncestorsAndSelf().Select(e => e.Attribute("TargetType")).FirstOrDefault(a => a != null)
                    ?? throw Error(where, "No TargetType to resolve the property " + text);
                owner = ResolveTypeName(targetType.Value, targetType.Parent, false);
                name = text;
            }
            return FindBindableProperty(owner, name) ?? throw Error(where, "No bindable property " + name + " on " + owner.FullName);
        }

        static XElement ElementOf(IXmlLineInfo where)
        {
            return where as XElement ?? (where as XObject)?.Parent;
        }

        static string Unescape(string value)
        {
            return value.StartsWith("{}", StringComparison.Ordinal) ? value.Substring(2) : value;
        }

        static bool IsMarkup(string value)
        {
            return value != null && value.StartsWith("{", StringComparison.Ordinal) && !value.StartsWith("{}", StringComparison.Ordinal);
        }

        // ---------- markup extensions: {Type positional, Name=value, Name={Nested ...}, Name='quoted'} ----------

        sealed class MarkupNode
        {
            public string TypeName;
            public readonly List<KeyValuePair<string, object>> Arguments = new List<KeyValuePair<string, object>>();
        }

        object EvaluateMarkup(string text, object target, object targetProperty, IXmlLineInfo where)
        {
            int pos = 0;
            MarkupNode node;
            try
            {
                node = ParseMarkup(text, ref pos);
                SkipWhite(text, ref pos);
                if (pos != text.Length)
                    throw new FormatException("unexpected text after the markup extension");
            }
            catch (FormatException ex)
            {
                throw Error(where, "Invalid markup extension \"" + text + "\": " + ex.Message);
            }
            return Evaluate(node, target, targetProperty, where);
        }

        object Evaluate(MarkupNode node, object target, object targetProperty, IXmlLineInfo where)
        {
            var element = ElementOf(where);
            var type = ResolveTypeName(node.TypeName, element, true);
            if (!typeof(IMarkupExtension).IsAssignableFrom(type))
                throw Error(where, type.FullName + " is not a markup extension");
            var extension = Activator.CreateInstance(type);
            foreach (var argument in node.Arguments)
            {
                var name = argument.Key ?? ContentPropertyName(type)
                    ?? throw Error(where, type.Name + " takes no positional argument");
                var property = FindProperty(type, name) ?? throw Error(where, "No property " + name + " on " + type.Name);
                var value = argument.Value is MarkupNode nested ? Evaluate(nested, extension, property, where) : argument.Value;
                property.SetValue(extension, ConvertTo(value, property.PropertyType, where, type));
            }
            try
            {
                return ((IMarkupExtension)extension).ProvideValue(new Services(this, element, target, targetProperty));
            }
            catch (Exception ex)
            {
                throw Wrap(where, ex);
            }
        }

        static void SkipWhite(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                pos++;
        }

        static MarkupNode ParseMarkup(string s, ref int pos)
        {
            SkipWhite(s, ref pos);
            if (pos >= s.Length || s[pos] != '{')
                throw new FormatException("'{' expected");
            pos++;
            SkipWhite(s, ref pos);
            int start = pos;
            while (pos < s.Length && !char.IsWhiteSpace(s[pos]) && s[pos] != '}' && s[pos] != ',')
                pos++;
            var node = new MarkupNode { TypeName = s.Substring(start, pos - start) };
            if (node.TypeName.Length == 0)
                throw new FormatException("extension name expected");
            while (true)
            {
                SkipWhite(s, ref pos);
                if (pos >= s.Length)
                    throw new FormatException("'}' expected");
                if (s[pos] == '}')
                {
                    pos++;
                    return node;
                }
                if (s[pos] == ',')
                {
                    pos++;
                    continue;
                }
                string key = null;
                object value;
                if (s[pos] == '{')
                    value = ParseMarkup(s, ref pos);
                else
                {
                    var token = ReadToken(s, ref pos, true);
                    if (pos < s.Length && s[pos] == '=')
                    {
                        pos++;
                        key = token.Trim();
                        SkipWhite(s, ref pos);
                        value = pos < s.Length && s[pos] == '{' ? (object)ParseMarkup(s, ref pos) : ReadToken(s, ref pos, false).Trim();
                    }
                    else
                        value = token.Trim();
                }
                node.Arguments.Add(new KeyValuePair<string, object>(key, value));
            }
        }

        static string ReadToken(string s, ref int pos, bool stopAtEquals)
        {
            var sb = new StringBuilder();
            SkipWhite(s, ref pos);
            if (pos < s.Length && (s[pos] == '\'' || s[pos] == '"'))
            {
                char quote = s[pos++];
                while (pos < s.Length && s[pos] != quote)
                {
                    if (s[pos] == '\\' && pos + 1 < s.Length)
                        pos++;
                    sb.Append(s[pos++]);
                }
                if (pos >= s.Length)
                    throw new FormatException("unterminated quoted value");
                pos++;
                return sb.ToString();
            }
            while (pos < s.Length && s[pos] != ',' && s[pos] != '}' && !(stopAtEquals && s[pos] == '='))
            {
                if (s[pos] == '\\' && pos + 1 < s.Length)
                    pos++;
                sb.Append(s[pos++]);
            }
            return sb.ToString();
        }

        // ---------- services handed to ProvideValue ----------

        sealed class Services : IServiceProvider, IProvideValueTarget, IRootObjectProvider, IXamlTypeResolver, IReferenceProvider, IXmlLineInfoProvider
        {
            readonly XamlContext _context;
            readonly XElement _element;

            public Services(XamlContext context, XElement element, object target, object targetProperty)
            {
                _context = context;
                _element = element;
                TargetObject = target;
                TargetProperty = targetProperty;
            }

            public object TargetObject { get; }
            public object TargetProperty { get; }
            public object RootObject => _context._root;
            public IXmlLineInfo XmlLineInfo => _element;

            public object GetService(Type serviceType)
            {
                if (serviceType == typeof(XamlContext))
                    return _context;
                return serviceType.IsInstanceOfType(this) ? this : null;
            }

            public Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null)
            {
                return _context.ResolveTypeName(qualifiedTypeName, _element, false);
            }

            public bool TryResolve(string qualifiedTypeName, out Type type)
            {
                try
                {
                    type = Resolve(qualifiedTypeName);
                    return true;
                }
                catch (XamlParseException)
                {
                    type = null;
                    return false;
                }
            }

            public object FindByName(string name)
            {
                return _context.FindByName(name);
            }
        }
    }
}
