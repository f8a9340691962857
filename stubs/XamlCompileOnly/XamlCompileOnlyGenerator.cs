// Compile-only step for Linux (the XAML markup compiler exists for Windows only): for each .xaml with an x:Class,
// handed in as AdditionalFiles by XamlCompileOnly.targets, emits the partial class with its x:Name fields and an
// InitializeComponent that loads the markup through Application.LoadComponent and connects the fields with FindName.
// The handlers named in the markup are referenced in a method that is never called, so a missing one or one with
// the wrong signature fails the build as it does with the real compiler. Nothing here renders; on Windows the real
// XAML compiler is used.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace XamlCompileOnly
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlCompileOnlyGenerator : IIncrementalGenerator
    {
        private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string CompatibilityNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        private const string FrameworkElement = "global::Microsoft.UI.Xaml.FrameworkElement";

        /// <summary>Where an element of the default XAML namespace is looked up, in this order.</summary>
        private static readonly string[] DefaultNamespaces =
        {
            "Microsoft.UI.Xaml.Controls",
            "Microsoft.UI.Xaml.Controls.Primitives",
            "Microsoft.UI.Xaml.Shapes",
            "Microsoft.UI.Xaml.Documents",
            "Microsoft.UI.Xaml.Media",
            "Microsoft.UI.Xaml",
        };

        /// <summary>Elements whose content is a namescope of its own: no fields for names inside them.</summary>
        private static readonly HashSet<string> TemplateElements = new HashSet<string>
        {
            "DataTemplate", "ControlTemplate", "ItemsPanelTemplate",
        };

        private static readonly DiagnosticDescriptor UnreadableXaml = new DiagnosticDescriptor(
            "XCO001", "XAML file not read", "{0}: the markup could not be read: {1}",
            "XamlCompileOnly", DiagnosticSeverity.Warning, true);

        private static readonly DiagnosticDescriptor UnknownType = new DiagnosticDescriptor(
            "XCO002", "XAML element type not found", "{0}: element '{1}' of x:Name '{2}' names a type not found in the compilation; the field is typed FrameworkElement",
            "XamlCompileOnly", DiagnosticSeverity.Warning, true);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var pages = context.AdditionalTextsProvider
                .Where(t => t.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Combine(context.AnalyzerConfigOptionsProvider)
                .Select((pair, ct) =>
                {
                    var options = pair.Right.GetOptions(pair.Left);
                    options.TryGetValue("build_metadata.AdditionalFiles.Link", out var link);
                    pair.Right.GlobalOptions.TryGetValue("build_property.MSBuildProjectDirectory", out var projectDir);
                    var path = !string.IsNullOrEmpty(link) ? link : RelativePath(projectDir, pair.Left.Path);
                    return new XamlFile(pair.Left.Path, path.Replace('\\', '/').TrimStart('/'), pair.Left.GetText(ct)?.ToString());
                });

            context.RegisterSourceOutput(pages.Combine(context.CompilationProvider), (spc, pair) => Emit(spc, pair.Left, pair.Right));
        }

        private sealed class XamlFile
        {
            public XamlFile(string fullPath, string projectPath, string text)
            {
                FullPath = fullPath;
                ProjectPath = projectPath;
                Text = text;
            }

            public string FullPath { get; }
            public string ProjectPath { get; }
            public string Text { get; }
        }

        private sealed class NamedElement
        {
            public string Name;
            public string Type;
            public string Modifier;
        }

        private static string RelativePath(string projectDir, string fullPath)
        {
            if (string.IsNullOrEmpty(projectDir)) return Path.GetFileName(fullPath);
            var dir = projectDir.Replace('\\', '/').TrimEnd('/') + "/";
            var file = fullPath.Replace('\\', '/');
            return file.StartsWith(dir, StringComparison.Ordinal) ? file.Substring(dir.Length) : Path.GetFileName(fullPath);
        }

        private static void Emit(SourceProductionContext spc, XamlFile file, Compilation compilation)
        {
            if (file.Text == null) return;
            XDocument doc;
            try
            {
                doc = XDocument.Parse(file.Text, LoadOptions.SetLineInfo);
            }
            catch (XmlException e)
            {
                spc.ReportDiagnostic(Diagnostic.Create(UnreadableXaml, Location.None, file.ProjectPath, e.Message));
                return;
            }

            var root = doc.Root;
            var className = (string)root.Attribute(XName.Get("Class", XamlNs));
            if (string.IsNullOrEmpty(className)) return;

            var ignorable = new HashSet<string>(((string)root.Attribute(XName.Get("Ignorable", CompatibilityNs)) ?? "")
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => root.GetNamespaceOfPrefix(p)?.NamespaceName ?? p));

            var fields = new List<NamedElement>();
            var handlers = new List<string>();
            var rootType = ResolveType(compilation, root.Name);
            CollectHandlers(compilation, file, root, rootType, handlers);
            foreach (var child in root.Elements())
                Walk(spc, compilation, file, ignorable, child, false, fields, handlers);

            var classSymbol = compilation.GetTypeByMetadataName(className);
            var connectVia = ConnectVia(classSymbol, rootType);

            var lastDot = className.LastIndexOf('.');
            var ns = lastDot > 0 ? className.Substring(0, lastDot) : null;
            var name = lastDot > 0 ? className.Substring(lastDot + 1) : className;

            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated>XamlCompileOnly (Linux compile-only step) from " + file.ProjectPath + "</auto-generated>");
            sb.AppendLine("#pragma warning disable");
            if (ns != null) sb.AppendLine("namespace " + ns).AppendLine("{");
            sb.Append("    partial class ").Append(name);
            if (rootType != null) sb.Append(" : ").Append(rootType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat));
            sb.AppendLine().AppendLine("    {");
            foreach (var f in fields)
                sb.AppendLine("        " + f.Modifier + " " + f.Type + " " + f.Name + ";");
            sb.AppendLine("        private bool _contentLoaded;");
            sb.AppendLine();
            sb.AppendLine("        public void InitializeComponent()");
            sb.AppendLine("        {");
            sb.AppendLine("            if (_contentLoaded) return;");
            sb.AppendLine("            _contentLoaded = true;");
            sb.AppendLine("            global::Microsoft.UI.Xaml.Application.LoadComponent(this, new global::System.Uri(\"ms-appx:///" + file.ProjectPath + "\"), global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);");
            if (connectVia != null)
                foreach (var f in fields)
                    sb.AppendLine("            this." + f.Name + " = (" + f.Type + ")" + connectVia + ".FindName(\"" + f.Name + "\");");
            sb.AppendLine("        }");
            sb.AppendLine();
            sb.AppendLine("        // The handlers the markup names; never called, it only makes the compiler check them.");
            sb.AppendLine("        private void __XamlCompileOnlyHandlers()");
            sb.AppendLine("        {");
            foreach (var h in handlers)
                sb.AppendLine(h.StartsWith("#") ? h : "            " + h);
            sb.AppendLine("        }");
            sb.AppendLine("    }");
            if (ns != null) sb.AppendLine("}");

            spc.AddSource(className + ".g.cs", SourceText.From(sb.ToString(), Encoding.UTF8));
        }

        /// <summary>Where FindName is called: the page itself, a window's content, or nothing (e.g. an Application).</summary>
        private static string ConnectVia(INamedTypeSymbol classSymbol, INamedTypeSymbol rootType)
        {
            foreach (var start in new[] { classSymbol, rootType })
            {
                for (var t = start; t != null; t = t.BaseType)
                {
                    var full = t.ToDisplayString();
                    if (full == "Microsoft.UI.Xaml.FrameworkElement") return "this";
                    if (full == "Microsoft.UI.Xaml.Window") return "((" + FrameworkElement + ")this.Content)";
                }
            }
            return null;
        }

        private static void Walk(SourceProductionContext spc, Compilation compilation, XamlFile file, HashSet<string> ignorable,
            XElement element, bool inTemplate, List<NamedElement> fields, List<string> handlers)
        {
            var nsName = element.Name.NamespaceName;
            if (ignorable.Contains(nsName) || nsName == XamlNs) return;

            // a property element (Grid.RowDefinitions) is no element: only its children are
            if (!element.Name.LocalName.Contains("."))
            {
                var type = ResolveType(compilation, element.Name);
                CollectHandlers(compilation, file, element, type, handlers);

                var name = (string)element.Attribute(XName.Get("Name", XamlNs));
                if (name == null && type != null && HasMember(type, "Name"))
                    name = (string)element.Attribute("Name");
                if (!inTemplate && !string.IsNullOrEmpty(name) && fields.All(f => f.Name != name))
                {
                    string typeName;
                    if (type != null)
                    {
                        typeName = type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
                    }
                    else
                    {
                        typeName = FrameworkElement;
                        spc.ReportDiagnostic(Diagnostic.Create(UnknownType, Location.None, file.ProjectPath, element.Name.LocalName, name));
                    }
                    fields.Add(new NamedElement
                    {
                        Name = name,
                        Type = typeName,
                        Modifier = FieldModifier((string)element.Attribute(XName.Get("FieldModifier", XamlNs))),
                    });
                }

                if (nsName == PresentationNs && TemplateElements.Contains(element.Name.LocalName))
                    inTemplate = true;
            }

            foreach (var child in element.Elements())
                Walk(spc, compilation, file, ignorable, child, inTemplate, fields, handlers);
        }

        /// <summary>Each attribute that names an event of the element's type, with a handler name as its value.</summary>
        private static void CollectHandlers(Compilation compilation, XamlFile file, XElement element, INamedTypeSymbol type, List<string> handlers)
        {
            if (type == null) return;
            foreach (var attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name.NamespaceName != "" || attribute.Name.LocalName.Contains(".")) continue;
                var handler = attribute.Value.Trim();
                if (handler.Length == 0 || handler.StartsWith("{")) continue;
                if (!HasEvent(type, attribute.Name.LocalName)) continue;
                // #line: a missing handler is reported at its place in the markup
                handlers.Add("#line " + ((IXmlLineInfo)attribute).LineNumber + " \"" + file.FullPath.Replace('\\', '/') + "\"");
                handlers.Add("((" + type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat) + ")null)." + attribute.Name.LocalName + " += this." + handler + ";");
                handlers.Add("#line default");
            }
        }

        private static bool HasEvent(INamedTypeSymbol type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.GetMembers(name).OfType<IEventSymbol>().Any()) return true;
            return false;
        }

        private static bool HasMember(INamedTypeSymbol type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.GetMembers(name).Length > 0) return true;
            return false;
        }

        /// <summary>Default XAML namespace: the WinUI namespaces in turn; using:Ns (or clr-namespace:Ns): Ns.Type.</summary>
        private static INamedTypeSymbol ResolveType(Compilation compilation, XName name)
        {
            var ns = name.NamespaceName;
            if (ns == PresentationNs)
            {
                foreach (var candidate in DefaultNamespaces)
                {
                    var t = compilation.GetTypeByMetadataName(candidate + "." + name.LocalName);
                    if (t != null) return t;
                }
                return null;
            }
            string clrNs = null;
            if (ns.StartsWith("using:", StringComparison.Ordinal)) clrNs = ns.Substring("using:".Length);
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal)) clrNs = ns.Substring("clr-namespace:".Length).Split(';')[0];
            return string.IsNullOrEmpty(clrNs) ? null : compilation.GetTypeByMetadataName(clrNs + "." + name.LocalName);
        }

        private static string FieldModifier(string value)
        {
            switch ((value ?? "").Trim().ToLowerInvariant())
            {
                case "public": return "public";
                case "internal":
                case "notpublic": return "internal";
                case "protected": return "protected";
                case "protected internal": return "protected internal";
                default: return "private";
            }
        }
    }
}
