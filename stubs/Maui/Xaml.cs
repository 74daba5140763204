// Stand-in for .NET MAUI: XAML loaded at run time from the assembly's embedded .xaml files, markup
// extensions, and the conversions of XAML strings and bound values to property types.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml
{
    public enum XamlCompilationOptions
    {
        Skip = 1,
        Compile = 2,
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) : Attribute
    {
        public XamlCompilationOptions XamlCompilationOptions { get; } = xamlCompilationOptions;
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public static class Extensions
    {
        /// <summary>Builds the view from the XAML whose x:Class is the calling type.</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var xaml = XamlLoader.Find(callingType.Assembly, it => (string?)it.Root!.Attribute(XamlLoader.X + "Class") == callingType.FullName)
                ?? throw new InvalidOperationException($"No XAML with x:Class {callingType.FullName}");
            new XamlLoader(callingType.Assembly, view!).Populate(view!, xaml.Root!);
            return view;
        }
    }

    sealed class XamlLoader
    {
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly XNamespace Maui = "http://schemas.microsoft.com/dotnet/2021/maui";

        readonly Assembly _assembly;
        readonly Dictionary<string, object> _names = new();
        readonly List<object> _ancestors = new();

        public XamlLoader(Assembly assembly, object root)
        {
            _assembly = assembly;
            if (root is Element element)
                element.NameScope = _names;
        }

        public static XDocument? Find(Assembly assembly, Func<XDocument, bool> match)
        {
            // This stub finds the XAML by loading and testing each embedded .xaml resource in
            // turn, whereas MAUI looks the resource up through the resource id attached to the
            // type.
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
            {
                using var stream = assembly.GetManifestResourceStream(name)!;
                var document = XDocument.Load(stream);
                if (match(document))
                    return document;
            }
            return null;
        }

        public static void LoadResource(ResourceDictionary dictionary, Assembly assembly, string path)
        {
            var suffix = path.Replace('/', '.').Replace('\\', '.');
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix))
                ?? throw new FileNotFoundException(path);
            using var stream = assembly.GetManifestResourceStream(name)!;
            new XamlLoader(assembly, dictionary).Populate(dictionary, XDocument.Load(stream).Root!);
        }

        object Create(XElement element)
        {
            var type = ResolveType(element.Name);
            if (type == typeof(DataTemplate))
                return new DataTemplate(() => Create(element.Elements().Single()));
            if (type.IsPrimitive || type == typeof(string))
                return ValueConverter.To(element.Value.Trim(), type)!;
            var instance = Activator.CreateInstance(type, nonPublic: true)!;
            Populate(instance, element);
            return instance;
        }

        public void Populate(object target, XElement element)
        {
            foreach (var attribute in element.Attributes())
            {
                // Every x: attribute except x:Name is skipped here, so x:DataType has no effect,
                // unlike MAUI, where it types the bindings beneath it; x:Key is read by AddTo
                // instead.
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace == X && attribute.Name.LocalName != "Name")
                    continue;
                if (attribute.Name == X + "Name")
                {
                    _names[attribute.Value] = target;
                    continue;
                }
                var owner = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                SetMember(target, owner, attribute.Name.LocalName, ProvideValue(attribute.Value, element));
            }

            _ancestors.Add(target);
            foreach (var child in element.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(target, child, Create(child));
                    continue;
                }
                var property = child.Name.LocalName[(dot + 1)..];
                if (!ResolveType(child.Name.Namespace + child.Name.LocalName[..dot]).IsInstanceOfType(target))
                    property = child.Name.LocalName;
                var current = target.GetType().GetProperty(property)?.GetValue(target);
                foreach (var item in child.Elements())
                {
                    if (current is IList or ResourceDictionary)
                        AddTo(current, item, Create(item));
                    else
                        SetMember(target, child.Name.Namespace, property, Create(item));
                }
            }
            _ancestors.Remove(target);
        }

        void AddContent(object target, XElement child, object value)
        {
            if (target is ResourceDictionary)
            {
                AddTo(target, child, value);
                return;
            }
            var contentName = target.GetType().GetCustomAttribute<ContentPropertyAttribute>()?.Name
                ?? throw new InvalidOperationException($"{target.GetType().Name} takes no content");
            if (target.GetType().GetProperty(contentName)!.GetValue(target) is IList list)
                list.Add(value);
            else
                SetMember(target, child.Name.Namespace, contentName, value);
        }

        static void AddTo(object collection, XElement item, object value)
        {
            if (collection is ResourceDictionary dictionary)
            {
                if (item.Attribute(X + "Key")?.Value is { } key)
                    dictionary.Add(key, value);
                else
                    dictionary.Add((Style)value);
            }
            else
            {
                ((IList)collection).Add(value);
            }
        }

        void SetMember(object target, XNamespace ns, string name, object? value)
        {
            var dot = name.IndexOf('.');
            var ownerType = dot < 0 ? target.GetType() : ResolveType(ns + name[..dot]);
            var member = dot < 0 ? name : name[(dot + 1)..];
            var property = FindBindableProperty(ownerType, member);
            if (target is BindableObject bindable && property != null)
            {
                if (value is BindingBase binding)
                    bindable.SetBinding(property, binding);
                else
                    bindable.SetValue(property, value);
                return;
            }
            var clr = ownerType.GetProperty(member) ?? throw new InvalidOperationException($"{ownerType.Name} has no property {member}");
            clr.SetValue(target, ValueConverter.To(value, clr.PropertyType));
        }

        static BindableProperty? FindBindableProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)?.GetValue(null) is BindableProperty property)
                    return property;
            return null;
        }

        Type ResolveType(XName name)
        {
            if (name.Namespace == X)
                return Type.GetType("System." + name.LocalName)!;
            foreach (var (assembly, clrNamespace) in ClrNamespaces(name.Namespace))
                if (assembly.GetType(clrNamespace + "." + name.LocalName) is { } type)
                    return type;
            throw new InvalidOperationException($"Type {name} not found");
        }

        IEnumerable<(Assembly, string)> ClrNamespaces(XNamespace ns)
        {
            if (ns == Maui)
            {
                var maui = typeof(Element).Assembly;
                yield return (maui, "Microsoft.Maui.Controls");
                yield return (maui, "Microsoft.Maui.Controls.Shapes");
                foreach (var definition in _assembly.GetCustomAttributes<XmlnsDefinitionAttribute>().Where(d => d.XmlNamespace == ns.NamespaceName))
                    yield return (_assembly, definition.ClrNamespace);
                yield break;
            }
            var clrNamespace = ns.NamespaceName.Replace("clr-namespace:", "").Split(';')[0];
            yield return (_assembly, clrNamespace);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                yield return (assembly, clrNamespace);
        }

        /// <summary>A XAML attribute's value: a markup extension's value when it is one, else the string.</summary>
        object? ProvideValue(string text, XElement scope)
        {
            text = text.Trim();
            // Text starting with the {} escape is returned with the {} still on it in this stub,
            // whereas MAUI strips the escape.
            if (!text.StartsWith('{') || text.StartsWith("{}"))
                return text;
            var inner = text[1..^1].Trim();
            var space = inner.IndexOfAny([' ', ',']);
            var typeName = space < 0 ? inner : inner[..space];
            var arguments = SplitArguments(space < 0 ? "" : inner[space..], scope);
            var positional = arguments.Where(a => a.key == null).Select(a => a.value).ToList();
            var named = arguments.Where(a => a.key != null).ToDictionary(a => a.key!, a => a.value);
            object? Get(string key) => named.TryGetValue(key, out var value) ? value : null;

            switch (typeName)
            {
                // Only Path, Mode, Converter, ConverterParameter, Source and StringFormat are
                // read, so other named arguments are dropped, such as FallbackValue or
                // TargetNullValue, which MAUI's binding extension accepts.
                case "Binding":
                    return new Binding((string?)(Get("Path") ?? positional.FirstOrDefault()) ?? ".",
                        ValueConverter.To(Get("Mode"), typeof(BindingMode)) is BindingMode mode ? mode : BindingMode.Default,
                        (IValueConverter?)Get("Converter"), Get("ConverterParameter"), Get("Source")) { StringFormat = (string?)Get("StringFormat") };
                case "TemplateBinding":
                    return new TemplateBinding((string)(Get("Path") ?? positional[0])!,
                        ValueConverter.To(Get("Mode"), typeof(BindingMode)) is BindingMode templateMode ? templateMode : BindingMode.Default,
                        (IValueConverter?)Get("Converter"), Get("ConverterParameter"));
                case "StaticResource":
                    var key = (string)positional[0]!;
                    // A missing key throws KeyNotFoundException here, while MAUI raises a
                    // XamlParseException instead.
                    return FindResource(key) ?? throw new KeyNotFoundException($"StaticResource {key}");
            }

            var colon = typeName.IndexOf(':');
            var prefix = colon < 0 ? "" : typeName[..colon];
            var localName = colon < 0 ? typeName : typeName[(colon + 1)..];
            var ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix)!;
            Type type;
            try
            {
                type = ResolveType(ns + (localName + "Extension"));
            }
            catch (InvalidOperationException)
            {
                type = ResolveType(ns + localName);
            }
            var extension = Activator.CreateInstance(type, nonPublic: true)!;
            foreach (var (name, value) in named)
            {
                var property = type.GetProperty(name)!;
                property.SetValue(extension, ValueConverter.To(value, property.PropertyType));
            }
            // Extensions get a null service provider in this stub, whereas MAUI hands them one
            // through which they can reach the target object and property.
            return extension is IMarkupExtension markup ? markup.ProvideValue(null!) : extension;
        }

        object? FindResource(string key)
        {
            for (int i = _ancestors.Count - 1; i >= 0; i--)
            {
                var resources = _ancestors[i] switch
                {
                    ResourceDictionary dictionary => dictionary,
                    VisualElement { IsResourcesCreated: true } visual => visual.Resources,
                    _ => null,
                };
                if (resources != null && resources.TryGetValue(key, out var value))
                    return value;
            }
            return Application.Current?.Resources.TryGetValue(key, out var found) == true ? found : null;
        }

        List<(string? key, object? value)> SplitArguments(string text, XElement scope)
        {
            var result = new List<(string?, object?)>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                var c = i < text.Length ? text[i] : ',';
                if (c == '\'' && depth == 0)
                    quoted = !quoted;
                else if (!quoted && c == '{')
                    depth++;
                else if (!quoted && c == '}')
                    depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    var part = text[start..i].Trim();
                    start = i + 1;
                    if (part.Length == 0)
                        continue;
                    var equals = part.IndexOf('=');
                    var brace = part.IndexOf('{');
                    string? key = equals > 0 && (brace < 0 || equals < brace) ? part[..equals].Trim() : null;
                    var value = (key == null ? part : part[(equals + 1)..]).Trim().Trim('\'');
                    result.Add((key, ProvideValue(value, scope)));
                }
            }
            return result;
        }
    }
}

namespace Microsoft.Maui.Controls
{
    /// <summary>Turns XAML strings and bound values into the types of the properties that take them.</summary>
    static class ValueConverter
    {
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static object? To(object? value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value))
                return value;
            if (value is string s)
                return FromString(s.Trim(), target);
            if (target.IsPrimitive && value is IConvertible)
                return System.Convert.ChangeType(value, target, Invariant);
            if (target == typeof(string))
                return value.ToString();
            return Implicit(value, target) ?? value;
        }

        static double[] Numbers(string s) => s.Split(',').Select(it => double.Parse(it, Invariant)).ToArray();

        static object? FromString(string s, Type type)
        {
            if (type.IsEnum)
                return Enum.Parse(type, s, ignoreCase: true);
            if (type.IsPrimitive)
                return System.Convert.ChangeType(s, type, Invariant);
            if (type == typeof(object))
                return s;
            if (type == typeof(Color))
                return Color.Parse(s);
            if (type == typeof(Brush))
                return new SolidColorBrush(Color.Parse(s));
            if (type == typeof(Thickness))
            {
                var n = Numbers(s);
                return n.Length switch { 1 => new Thickness(n[0]), 2 => new Thickness(n[0], n[1]), _ => new Thickness(n[0], n[1], n[2], n[3]) };
            }
            if (type == typeof(CornerRadius))
            {
                var n = Numbers(s);
                return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Rect))
            {
                var n = Numbers(s);
                return new Rect(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
                return GridLengthFrom(s);
            if (type == typeof(RowDefinitionCollection))
            {
                var rows = new RowDefinitionCollection();
                rows.AddRange(s.Split(',').Select(it => new RowDefinition { Height = GridLengthFrom(it.Trim()) }));
                return rows;
            }
            if (type == typeof(ColumnDefinitionCollection))
            {
                var columns = new ColumnDefinitionCollection();
                columns.AddRange(s.Split(',').Select(it => new ColumnDefinition { Width = GridLengthFrom(it.Trim()) }));
                return columns;
            }
            var named = type.GetField(s, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                ?? type.GetProperty(s, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            if (named != null && type.IsInstanceOfType(named))
                return named;
            return Implicit(s, type) ?? s;
        }

        static GridLength GridLengthFrom(string s)
        {
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                return GridLength.Auto;
            if (s.EndsWith('*'))
                return new GridLength(s.Length == 1 ? 1 : double.Parse(s[..^1], Invariant), GridUnitType.Star);
            return new GridLength(double.Parse(s, Invariant));
        }

        static object? Implicit(object value, Type type)
        {
            var op = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            return op?.Invoke(null, [value]);
        }
    }
}
