// Stand-in for the XAML part of the .NET MAUI build: for each .xaml with an x:Class whose class is
// declared partial, generates InitializeComponent (loading the XAML at run time) and a field for
// each x:Name.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Maui.Generator
{
    [Generator]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string Maui = "http://schemas.microsoft.com/dotnet/2021/maui";

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var xamls = context.AdditionalTextsProvider
                .Where(file => file.Path.EndsWith(".xaml"))
                .Select((file, token) => file.GetText(token)?.ToString());
            context.RegisterSourceOutput(xamls.Combine(context.CompilationProvider), (output, pair) =>
            {
                if (pair.Left != null && Generate(pair.Left, pair.Right) is { } source)
                    output.AddSource(source.Name + ".xaml.g.cs", source.Code);
            });
        }

        static (string Name, string Code)? Generate(string text, Compilation compilation)
        {
            var root = XDocument.Parse(text).Root!;
            var className = (string)root.Attribute(X + "Class");
            var symbol = className == null ? null : compilation.GetTypeByMetadataName(className);
            var isPartial = symbol?.DeclaringSyntaxReferences
                .Any(r => r.GetSyntax() is ClassDeclarationSyntax c && c.Modifiers.Any(SyntaxKind.PartialKeyword)) == true;
            if (symbol == null || !isPartial)
                return null;

            var code = new StringBuilder();
            code.AppendLine("#nullable disable");
            code.AppendLine($"namespace {symbol.ContainingNamespace.ToDisplayString()}");
            code.AppendLine("{");
            code.AppendLine($"    partial class {symbol.Name} : {Resolve(root.Name, compilation)}");
            code.AppendLine("    {");
            var named = root.Descendants().Where(e => e.Attribute(X + "Name") != null).ToList();
            foreach (var element in named)
                code.AppendLine($"        private {Resolve(element.Name, compilation)} {element.Attribute(X + "Name").Value};");
            code.AppendLine();
            code.AppendLine("        private void InitializeComponent()");
            code.AppendLine("        {");
            code.AppendLine($"            global::Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(this, typeof({symbol.Name}));");
            foreach (var element in named)
            {
                var name = element.Attribute(X + "Name").Value;
                code.AppendLine($"            {name} = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<{Resolve(element.Name, compilation)}>(this, \"{name}\");");
            }
            code.AppendLine("        }");
            code.AppendLine("    }");
            code.AppendLine("}");
            return (symbol.Name, code.ToString());
        }

        static string Resolve(XName name, Compilation compilation)
        {
            foreach (var clrNamespace in ClrNamespaces(name.NamespaceName, compilation))
            {
                if (compilation.GetTypeByMetadataName(clrNamespace + "." + name.LocalName) is { } type)
                    return type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
            }
            return "global::System.Object";
        }

        static IEnumerable<string> ClrNamespaces(string ns, Compilation compilation)
        {
            if (ns != Maui)
                return new[] { ns.Replace("clr-namespace:", "").Split(';')[0] };
            var defined = compilation.Assembly.GetAttributes()
                .Where(a => a.AttributeClass?.Name == "XmlnsDefinitionAttribute" && (string)a.ConstructorArguments[0].Value == Maui)
                .Select(a => (string)a.ConstructorArguments[1].Value);
            return new[] { "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes" }.Concat(defined);
        }
    }
}
