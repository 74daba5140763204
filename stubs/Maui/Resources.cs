// Stand-in for .NET MAUI: resource dictionaries (loaded from XAML too) and styles.
using System.Reflection;

namespace Microsoft.Maui.Controls
{
    public class ResourceDictionary
    {
        readonly Dictionary<string, object?> _values = new();

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public void Add(string key, object? value) => _values[key] = value;

        /// <summary>Adds an implicit style, for every element of the style's target type.</summary>
        public void Add(Style style) => _values[style.TargetType.FullName!] = style;

        public object? this[string key]
        {
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException(key);
            set => _values[key] = value;
        }

        public bool TryGetValue(string key, out object? value)
        {
            if (_values.TryGetValue(key, out value))
                return true;
            foreach (var merged in MergedDictionaries.Reverse())
                if (merged.TryGetValue(key, out value))
                    return true;
            return false;
        }

        /// <summary>Loads the dictionary from the XAML file embedded in the assembly under the resource path.</summary>
        public void SetAndLoadSource(Uri value, string resourcePath, Assembly assembly, System.Xml.IXmlLineInfo? lineInfo)
        {
            Xaml.XamlLoader.LoadResource(this, assembly, resourcePath);
        }
    }

    public class Setter
    {
        public BindableProperty? Property { get; set; }

        public object? Value { get; set; }
    }

    public class Style
    {
        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; }

        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void Apply(BindableObject target)
        {
            foreach (var setter in Setters)
                if (!target.IsSet(setter.Property!))
                    target.SetValue(setter.Property!, setter.Value);
        }
    }
}
