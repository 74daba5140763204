// Stand-in for .NET MAUI: the value types that layouts and controls take.
namespace Microsoft.Maui
{
    public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }

        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }

        public static implicit operator Thickness(double uniform) => new(uniform);
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto,
    }

    public readonly record struct GridLength(double Value, GridUnitType GridUnitType)
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }

        public static GridLength Auto => new(1, GridUnitType.Auto);

        public static GridLength Star => new(1, GridUnitType.Star);

        public static implicit operator GridLength(double value) => new(value);
    }

    public readonly record struct CornerRadius(double TopLeft, double TopRight, double BottomLeft, double BottomRight)
    {
        public CornerRadius(double uniform) : this(uniform, uniform, uniform, uniform) { }
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End,
    }

    public sealed class Keyboard
    {
        readonly string _name;

        Keyboard(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Only four keyboards exist in this stub, while MAUI also offers others such as Text, Url
        /// and Chat.
        /// </summary>
        public static Keyboard Default { get; } = new(nameof(Default));
        public static Keyboard Email { get; } = new(nameof(Email));
        public static Keyboard Numeric { get; } = new(nameof(Numeric));
        public static Keyboard Telephone { get; } = new(nameof(Telephone));

        public override string ToString() => _name;
    }
}

namespace Microsoft.Maui.Controls
{
    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill,
    }

    public readonly record struct LayoutOptions(LayoutAlignment Alignment, bool Expands)
    {
        public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
    }

    /// <summary>
    /// Only None and Bold are defined here, while MAUI's FontAttributes also has Italic.
    /// </summary>
    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1,
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal,
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>
        /// This stub always reports Android, whatever machine it runs on, unlike MAUI, which gives
        /// the platform the app is actually running on.
        /// </summary>
        public static string RuntimePlatform => Android;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string? oldTextValue, string? newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }

        public string? OldTextValue { get; }

        public string? NewTextValue { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }

    /// <summary>Maps an XML namespace of XAML to a CLR namespace of the assembly.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XmlnsDefinitionAttribute(string xmlNamespace, string clrNamespace) : Attribute
    {
        public string XmlNamespace { get; } = xmlNamespace;

        public string ClrNamespace { get; } = clrNamespace;
    }
}
