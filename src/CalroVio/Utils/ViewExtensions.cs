/*
 * View helpers used across the pages. ImageUtils looks up embedded resources for images and text
 * and keeps a cache of downloaded images. Attached properties handle hardware back commands, CSS
 * backgrounds and a maximum width. The file also adds tap gestures, safe-area padding and small
 * XAML value converters. Images and files are found by name suffix among the manifest resources of
 * the assemblies in ImageUtils.Assemblies, so that list must be filled before any Resource is set
 * or GetText is called.
 */
using System.Globalization;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Misalio.Views;
using Services;

namespace Utils
{
    public static class ImageUtils
    {
        /// <summary>
        /// Maps each URL to its decoded image, or to null when the download failed. Because a
        /// failed URL stays in the map, it is not tried again.
        /// </summary>
        static readonly Dictionary<string, object?> _imageCache = new();

        /// <summary>Decodes an image (set by the platform).</summary>
        public static Func<Stream, object?> FromStream = _ => null;

        /// <summary>The assemblies whose embedded resources hold the app's images and files.</summary>
        public static readonly List<Assembly> Assemblies = new();

        /// <summary>
        /// Setting Resource looks up the name at once and sets the Image's Source to a stream
        /// factory over the found resource. An unknown name sets Source to null. The cast to Image
        /// means this property may be attached only to an Image.
        /// </summary>
        public static readonly BindableProperty ResourceProperty = BindableProperty.CreateAttached("Resource", typeof(string), typeof(ImageUtils), null,
            propertyChanged: (bindable, _, newValue) => ((Image)bindable).Source = newValue is string name && Find(name) is { } found
                ? ImageSource.FromStream(() => found.assembly.GetManifestResourceStream(found.resource)!)
                : null);

        /// <summary>
        /// Forwards the value to CssView.Css, so this property may be attached only to a CssView.
        /// </summary>
        public static readonly BindableProperty CssProperty = BindableProperty.CreateAttached("Css", typeof(string), typeof(ImageUtils), null,
            propertyChanged: (bindable, _, newValue) => ((CssView)bindable).Css = (string?)newValue);

        public static void SetResource(this Image image, string name) => image.SetValue(ResourceProperty, name);

        static (Assembly assembly, string resource)? Find(string name)
        {
            foreach (var assembly in Assemblies)
                foreach (var resource in assembly.GetManifestResourceNames())
                    if (resource.EndsWith(name))
                        return (assembly, resource);
            return null;
        }

        public static string GetText(string name)
        {
            // Throws FileNotFoundException when no resource name ends with the given name.
            var (assembly, resource) = Find(name) ?? throw new FileNotFoundException(name);
            using var reader = new StreamReader(assembly.GetManifestResourceStream(resource)!);
            return reader.ReadToEnd();
        }

        /// <summary>Downloads and decodes the image at the address once, so that it shows at once later.</summary>
        public static async Task WarmImageCacheByUrlAsync(string? url)
        {
            // Returns without downloading when the URL is null or empty, or when it is already
            // cached, even if the cached entry is a failure.
            if (string.IsNullOrEmpty(url) || _imageCache.ContainsKey(url))
                return;
            try
            {
                using var client = new HttpClient();
                // The bytes are decoded by FromStream, which returns null until the platform
                // replaces it; until then every cache entry is null.
                _imageCache[url] = FromStream(new MemoryStream(await client.GetByteArrayAsync(url)));
            }
            catch (Exception)
            {
                // Any failure caches null, so the URL is not fetched again.
                _imageCache[url] = null;
            }
        }
    }

    public static class PageUtils
    {
        public static readonly BindableProperty HardwareBackCommandProperty =
            BindableProperty.CreateAttached("HardwareBackCommand", typeof(ICommand), typeof(PageUtils));

        /// <summary>The hardware back button runs the page's back command when it has one.</summary>
        public static bool OnBackButtonPressed(this Page page, Func<bool> baseOnBackButtonPressed)
        {
            // Without a command, the base behaviour decides. With one, the command runs and true
            // tells MAUI the press was handled, so the page does not go back on its own.
            if (page.GetValue(HardwareBackCommandProperty) is not ICommand command)
                return baseOnBackButtonPressed();
            command.Execute(null);
            return true;
        }
    }

    public static class ViewUtils
    {
        /// <summary>
        /// Defaults to positive infinity, which sets no limit.
        /// </summary>
        public static readonly BindableProperty MaxWidthProperty = BindableProperty.CreateAttached("MaxWidth", typeof(double), typeof(ViewUtils), double.PositiveInfinity);

        public static void AddTapAction(this View view, Action action)
        {
            // Each call adds one more recognizer, so calling this twice on a view runs both
            // actions on a single tap.
            view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(action) });
        }

        /// <summary>Hands the page padding that keeps clear of the system bars, now and when they change.</summary>
        public static IDisposable SubscribeInsets(this IPlatformInfo platformInfo, Action<Thickness> setPadding)
        {
            // Pads only vertically, by the top and bottom safe-area insets; the sides get zero.
            void Set() => setPadding(new Thickness(0, platformInfo.SafeAreaInsetsTop, 0, platformInfo.SafeAreaInsetsBottom));
            // The padding is applied once at once, so it is right before the first Changed event
            // arrives. Disposing the returned subscription stops later updates.
            Set();
            return platformInfo.Changed.Subscribe(_ => Set());
        }
    }

    class InvertBoolExtension : IValueConverter, IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => this;

        /// <summary>
        /// Any value that is not a boxed true becomes true, so null also becomes true. ConvertBack
        /// does the same, so a two-way binding inverts in both directions.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>False when the value equals the parameter.</summary>
    class ValueToFalseExtension : IValueConverter, IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => this;

        /// <summary>
        /// Uses object.Equals, so the parameter must have the value's type: a XAML string "1" does
        /// not equal an int 1.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !Equals(value, parameter);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    class NullToFalseExtension : IValueConverter, IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => this;

        /// <summary>
        /// Any non-null value gives true, including an empty string or false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
