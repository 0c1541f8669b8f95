// Build task of the Xamarin.Forms stand-in: writes the partial class (base type, x:Name fields, InitializeComponent) of each XAML with x:Class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

/// <summary>
/// Writes, for each XAML item, a partial class with the x:Name fields and an InitializeComponent
/// that loads the XAML and then looks up each field by name; a failing file is logged as an error
/// and the loop goes on to the next one. Xamarin.Forms resolves other xmlns URIs through the
/// XmlnsDefinition attributes of referenced assemblies, but this stub knows only the Forms and x:
/// URIs and clr-namespace forms, and it fails on any other URI.
/// </summary>
public class XamlPartialClassTask : Task
{
    const string FormsUri = "http://xamarin.com/schemas/2014/forms";
    const string XUri = "http://schemas.microsoft.com/winfx/2009/xaml";
    static readonly XNamespace X = XUri;
    static readonly string[] Templates = { "DataTemplate", "ControlTemplate" };

    [Required]
    public ITaskItem[] XamlFiles { get; set; }

    public override bool Execute()
    {
        foreach (var item in XamlFiles)
        {
            var output = item.GetMetadata("ClassFile");
            try
            {
                var code = ClassCode(XDocument.Load(item.ItemSpec, LoadOptions.SetLineInfo));
                Directory.CreateDirectory(Path.GetDirectoryName(output));
                File.WriteAllText(output, code);
            }
            catch (Exception ex)
            {
                Log.LogError(null, "XAML", null, item.ItemSpec, 0, 0, 0, 0, ex.Message);
            }
        }
        return !Log.HasLoggedErrors;
    }

    static string ClassCode(XDocument doc)
    {
        var root = doc.Root;
        var cls = (string)root.Attribute(X + "Class");
        if (cls == null)
            return "// " + root.Name.LocalName + " without x:Class: embedded only.\n";
        int dot = cls.LastIndexOf('.');
        var ns = dot < 0 ? null : cls.Substring(0, dot);
        var name = cls.Substring(dot + 1);
        var fields = new List<string[]>();
        Collect(root, fields);
        var sb = new StringBuilder();
        sb.AppendLine("// Partial class of " + cls + " from its XAML.");
        if (ns != null)
            sb.AppendLine("namespace " + ns).AppendLine("{");
        sb.AppendLine("    public partial class " + name + " : " + TypeName(root));
        sb.AppendLine("    {");
        foreach (var f in fields)
            sb.AppendLine("        " + f[0] + " " + f[1] + " " + f[2] + ";");
        sb.AppendLine();
        sb.AppendLine("        private void InitializeComponent()");
        sb.AppendLine("        {");
        sb.AppendLine("            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(" + name + "));");
        foreach (var f in fields)
            sb.AppendLine("            " + f[2] + " = global::Xamarin.Forms.NameScopeExtensions.FindByName<" + f[1] + ">(this, \"" + f[2] + "\");");
        sb.AppendLine("        }");
        sb.AppendLine("    }");
        if (ns != null)
            sb.AppendLine("}");
        return sb.ToString();
    }

    static void Collect(XElement element, List<string[]> fields)
    {
        var xname = (string)element.Attribute(X + "Name");
        if (xname != null)
        {
            var modifier = ((string)element.Attribute(X + "FieldModifier") ?? "private").ToLowerInvariant();
            if (modifier == "notpublic")
                modifier = "internal";
            fields.Add(new[] { modifier, TypeName(element), xname });
        }
        foreach (var child in element.Elements())
        {
            if (Templates.Contains(child.Name.LocalName) && child.Name.NamespaceName == FormsUri)
                continue;
            Collect(child, fields);
        }
    }

    static string TypeName(XElement element)
    {
        var name = element.Name.LocalName;
        var result = ClrName(element.Name.Namespace, name, element);
        var args = (string)element.Attribute(X + "TypeArguments");
        if (args != null)
            result += "<" + string.Join(", ", args.Split(',').Select(a => QualifiedName(a.Trim(), element))) + ">";
        return result;
    }

    static string QualifiedName(string qualified, XElement element)
    {
        int colon = qualified.IndexOf(':');
        var ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(qualified.Substring(0, colon));
        if (ns == null)
            throw new InvalidOperationException("Undeclared xmlns prefix in " + qualified + " (line " + ((System.Xml.IXmlLineInfo)element).LineNumber + ")");
        return ClrName(ns, colon < 0 ? qualified : qualified.Substring(colon + 1), element);
    }

    static string ClrName(XNamespace ns, string name, XElement element)
    {
        var uri = ns.NamespaceName;
        if (uri == FormsUri)
            return "global::Xamarin.Forms." + name;
        if (uri == XUri)
            return "global::System." + name;
        if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal))
            return "global::" + uri.Substring("clr-namespace:".Length).Split(';')[0].Trim() + "." + name;
        throw new InvalidOperationException("Unknown xmlns " + uri + " for " + name + " (line " + ((System.Xml.IXmlLineInfo)element).LineNumber + ")");
    }
}
