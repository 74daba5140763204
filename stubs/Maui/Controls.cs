// Stand-in for .NET MAUI: layouts, templated views and controls. Nothing is drawn: they hold their
// values for the bindings, the handlers and the host that prints the screen.
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    [ContentProperty(nameof(Children))]
    public class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout));

        public Layout()
        {
            var children = new ObservableCollection<View>();
            children.CollectionChanged += OnChildrenChanged;
            Children = children;
        }

        public IList<View> Children { get; }

        /// <summary>
        /// Any change to the items rebuilds every child through BindableLayout.Fill, so each item
        /// view is made again and loses its state; real MAUI adds, removes or moves just the
        /// affected views.
        /// </summary>
        internal void OnItemsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => BindableLayout.Fill(this);

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }
    }

    public sealed class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public sealed class ColumnDefinition
    {
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public sealed class RowDefinitionCollection : List<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : List<ColumnDefinition>
    {
    }

    public class Grid : Layout
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

        public RowDefinitionCollection RowDefinitions { get; set; } = new();

        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new();

        /// <summary>
        /// These spacings, like the other plain properties in this file, are not bindable
        /// properties here, so SetBinding cannot target them; in real MAUI they are bindable.
        /// </summary>
        public double RowSpacing { get; set; }

        public double ColumnSpacing { get; set; }

        public static void SetRow(BindableObject view, int value) => view.SetValue(RowProperty, value);

        public static void SetColumn(BindableObject view, int value) => view.SetValue(ColumnProperty, value);

        public static void SetRowSpan(BindableObject view, int value) => view.SetValue(RowSpanProperty, value);

        public static void SetColumnSpan(BindableObject view, int value) => view.SetValue(ColumnSpanProperty, value);
    }

    public class StackLayout : Layout
    {
        public StackOrientation Orientation { get; set; }

        public double Spacing { get; set; }
    }

    [ContentProperty(nameof(Content))]
    public class ScrollView : View
    {
        View? _content;

        public View? Content
        {
            get => _content;
            set => ReplaceLogicalChild(ref _content, value);
        }
    }

    /// <summary>Makes the visual tree of a templated view.</summary>
    public class ControlTemplate
    {
        readonly Func<object> _loadTemplate;

        public ControlTemplate(Func<object> loadTemplate)
        {
            _loadTemplate = loadTemplate;
        }

        public object CreateContent() => _loadTemplate();
    }

    /// <summary>A view whose visual tree comes from its control template, bound to it by template bindings.</summary>
    public class TemplatedView : Layout
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(TemplatedView),
            propertyChanged: (bindable, _, newValue) => ((TemplatedView)bindable).OnControlTemplateChanged((ControlTemplate?)newValue));

        View? _templateRoot;

        public ControlTemplate? ControlTemplate
        {
            get => (ControlTemplate?)GetValue(ControlTemplateProperty);
            set => SetValue(ControlTemplateProperty, value);
        }

        void OnControlTemplateChanged(ControlTemplate? template)
        {
            if (_templateRoot != null)
                Children.Remove(_templateRoot);
            _templateRoot = template?.CreateContent() as View;
            if (_templateRoot == null)
                return;
            _templateRoot.TemplatedParent = this;
            Children.Insert(0, _templateRoot);
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var view = (ContentView)bindable;
                if (oldValue is View old)
                    view.Children.Remove(old);
                // Content becomes a sibling of any template root among Children; real MAUI shows
                // it inside the template's ContentPresenter when a control template is set.
                if (newValue is View content)
                    view.Children.Add(content);
            });

        public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class Frame : ContentView
    {
        public float CornerRadius { get; set; }

        public Color? BorderColor { get; set; }

        public bool HasShadow { get; set; }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView));

        public Color Color { get => (Color)GetValue(ColorProperty)!; set => SetValue(ColorProperty, value); }
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Label));

        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public Color TextColor { get => (Color)GetValue(TextColorProperty)!; set => SetValue(TextColorProperty, value); }

        public double FontSize { get => (double)GetValue(FontSizeProperty)!; set => SetValue(FontSizeProperty, value); }

        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty)!; set => SetValue(FontAttributesProperty, value); }

        public TextAlignment HorizontalTextAlignment { get; set; }

        public TextAlignment VerticalTextAlignment { get; set; }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = stream };
    }

    public sealed class StreamImageSource : ImageSource
    {
        public Func<Stream>? Stream { get; set; }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image));

        public ImageSource? Source { get => (ImageSource?)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class Entry : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Entry), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((Entry)bindable).TextChanged?.Invoke(bindable, new TextChangedEventArgs((string?)oldValue, (string?)newValue)));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(Entry));
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(Entry));
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(Entry), Keyboard.Default);

        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public string? Placeholder { get => (string?)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }

        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty)!; set => SetValue(IsPasswordProperty, value); }

        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty)!; set => SetValue(KeyboardProperty, value); }

        public event EventHandler<TextChangedEventArgs>? TextChanged;
    }

    public class Picker : View
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay);

        public string? Title { get; set; }

        public IList<string> Items { get; } = new List<string>();

        /// <summary>
        /// Any index is stored as given here; real MAUI clamps SelectedIndex to the range from -1
        /// to the last item and raises SelectedIndexChanged.
        /// </summary>
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty)!; set => SetValue(SelectedIndexProperty, value); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator));

        public bool IsRunning { get => (bool)GetValue(IsRunningProperty)!; set => SetValue(IsRunningProperty, value); }

        public Color? Color { get; set; }
    }

    public abstract class WebViewSource
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public sealed class UrlWebViewSource : WebViewSource
    {
        public string? Url { get; set; }
    }

    public sealed class HtmlWebViewSource : WebViewSource
    {
        public string? Html { get; set; }
    }

    public enum WebNavigationEvent
    {
        NewPage = 3,
    }

    public enum WebNavigationResult
    {
        Success = 1,
    }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
        {
            NavigationEvent = navigationEvent;
            Source = source;
            Url = url;
        }

        public WebNavigationEvent NavigationEvent { get; }

        public WebViewSource Source { get; }

        public string Url { get; }
    }

    public sealed class WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
        : WebNavigationEventArgs(navigationEvent, source, url)
    {
        public bool Cancel { get; set; }
    }

    public sealed class WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result)
        : WebNavigationEventArgs(navigationEvent, source, url)
    {
        public WebNavigationResult Result { get; } = result;
    }

    /// <summary>
    /// A renderer stand-in: setting the source, or moving to an address as a link or a redirect in the
    /// page does, raises <see cref="Navigating"/>, then, unless that is cancelled, loads the page and
    /// raises <see cref="Navigated"/>. An HTML source is the page; an address of the site's host is
    /// requested from the site, in the site's scheme; other addresses load nothing.
    /// </summary>
    public class WebView : View
    {
        static readonly HttpClient Client = new();

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView),
            propertyChanged: (bindable, _, newValue) => ((WebView)bindable).Load((WebViewSource?)newValue));

        /// <summary>The site that the device reaches (the host sets it): its host's pages are requested from it.</summary>
        public static Uri? Site { get; set; }

        public WebViewSource? Source { get => (WebViewSource?)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        /// <summary>The address of the page shown.</summary>
        public string? Address { get; private set; }

        /// <summary>The HTML of the page shown, when there is one.</summary>
        public string? Html { get; private set; }

        public bool IsLoading { get; private set; }

        public event EventHandler<WebNavigatingEventArgs>? Navigating;

        public event EventHandler<WebNavigatedEventArgs>? Navigated;

        void Load(WebViewSource? source)
        {
            if (source != null)
                Move(source, source is UrlWebViewSource { Url: { } u } ? u : "about:blank");
        }

        /// <summary>Moves to the address, relative to the page's own; false when it is no address.</summary>
        public bool GoTo(string address)
        {
            if (!Uri.TryCreate(new Uri(Address ?? "about:blank"), address, out var url))
                return false;
            Move(new UrlWebViewSource { Url = url.ToString() }, url.ToString());
            return true;
        }

        async void Move(WebViewSource source, string url)
        {
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel)
                return;
            (Address, Html) = (url, (source as HtmlWebViewSource)?.Html);
            if (Site != null && Uri.TryCreate(url, UriKind.Absolute, out var page) && page.Authority == Site.Authority)
            {
                IsLoading = true;
                try
                {
                    using var response = await Client.GetAsync(new UriBuilder(page) { Scheme = Site.Scheme, Port = Site.Port }.Uri);
                    Html = response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : null;
                }
                catch (HttpRequestException)
                {
                }
                IsLoading = false;
            }
            // Always reports Success, even when the request failed or nothing loaded; real MAUI
            // reports a failure result in such cases.
            Navigated?.Invoke(this, new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
        }
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    public abstract class Geometry : BindableObject
    {
    }

    public sealed class RoundRectangleGeometry : Geometry
    {
        public CornerRadius CornerRadius { get; set; }

        public Rect Rect { get; set; }
    }

    public class Rectangle : View
    {
        public Brush? Fill { get; set; }

        public double StrokeThickness { get; set; }

        public Geometry? Clip { get; set; }
    }
}

namespace Microsoft.Maui.Controls
{
    public abstract class Brush
    {
    }

    public sealed class SolidColorBrush(Color color) : Brush
    {
        public Color Color { get; } = color;
    }
}

namespace Microsoft.Maui.Controls
{
    /// <summary>Makes the view of one item: the XAML inside a DataTemplate element.</summary>
    public class DataTemplate
    {
        readonly Func<object> _loadTemplate;

        public DataTemplate(Func<object> loadTemplate)
        {
            _loadTemplate = loadTemplate;
        }

        public object CreateContent() => _loadTemplate();
    }

    /// <summary>Fills a layout with a view for each item of its items source, made by its item template.</summary>
    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(System.Collections.IEnumerable), typeof(BindableLayout),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var layout = (Layout)bindable;
                if (oldValue is System.Collections.Specialized.INotifyCollectionChanged oldItems)
                    oldItems.CollectionChanged -= layout.OnItemsChanged;
                if (newValue is System.Collections.Specialized.INotifyCollectionChanged newItems)
                    newItems.CollectionChanged += layout.OnItemsChanged;
                Fill(layout);
            });

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout),
            propertyChanged: (bindable, _, _) => Fill((Layout)bindable));

        internal static void Fill(Layout layout)
        {
            while (layout.Children.Count > 0)
                layout.Children.RemoveAt(layout.Children.Count - 1);
            // Without an item template the layout stays empty here; real MAUI shows each item as a
            // Label with the item's text.
            if (layout.GetValue(ItemTemplateProperty) is not DataTemplate template || layout.GetValue(ItemsSourceProperty) is not System.Collections.IEnumerable items)
                return;
            foreach (var item in items)
            {
                var view = (View)template.CreateContent();
                view.BindingContext = item;
                layout.Children.Add(view);
            }
        }
    }
}
