/*
 * Loads embedded images and the two Open Sans fonts from the given assemblies, and downloads
 * images by URL. Results from both sources are kept in dictionaries. It also measures text with a
 * widget's font, or with the factory's default font when the widget has none. Pages use the
 * measured sizes to size their widgets.
 */
using System.Net;
using System.Reflection;
using Widgets.Core;
using Widgets.Ext;
using Stream = System.IO.Stream;

namespace CalroVio.NewPages;

public class ImageRepository
{
    readonly IImageFactory _imageFactory;
    readonly Assembly[] _assemblies;

    readonly Lazy<IFont> _openSans400;
    readonly Lazy<IFont> _openSans600;

    /// <summary>
    /// `Normal` and `OpenSans400` read the same `Lazy`, so the regular font is loaded once, on
    /// first access to either. `Bold` and `OpenSans600` likewise share one `Lazy`.
    /// </summary>
    public IFont Normal => _openSans400.Value;
    public IFont Bold => _openSans600.Value;

    public IFont OpenSans400 => _openSans400.Value;
    public IFont OpenSans600 => _openSans600.Value;

    /// <summary>
    /// Stores only successfully decoded downloads, so a failed URL is requested again on the next
    /// call.
    /// </summary>
    readonly Dictionary<string, IImage?> _imageByUrlCache = new();
    /// <summary>
    /// Stores null results too, so a name with no matching resource is searched only once.
    /// </summary>
    readonly Dictionary<string, IImage?> _resourceCache = new();

    public static readonly RgbaColor ColorBlueMain = new RgbaColor(82, 190, 255); // #52BEFF

    public ImageRepository(IImageFactory imageFactory, params Assembly[] assemblies)
    {
        _imageFactory = imageFactory;
        _assemblies = assemblies;

        _openSans400 = LoadFont("OpenSans-Regular-400.ttf");
        _openSans600 = LoadFont("OpenSans-SemiBold-600.ttf");
    }

    Lazy<IFont> LoadFont(string name)
    {
        return new(() =>
        {
            using Stream stream = GetStream(name);
            return _imageFactory.LoadFont(stream);
        });
    }

    public IImage? GetImage(string name)
    {
        if (!_resourceCache.TryGetValue(name, out var image))
        {
            // The first request loads the image. Later requests for the same name return the
            // cached value, even when that value is null.
            _resourceCache[name] = image = LoadImageOrNull(name);
        }

        return image;
    }

    public void Hug(TextWidget widget)
    {
        (float width, float height) = MeasureText(widget);
        // Creates layout params when the widget has none, so `WithSize` has something to modify.
        widget.LayoutParams ??= new LayoutParams();
        widget.LayoutParams.WithSize(width, height);
    }

    public (float width, float height) MeasureText(TextWidget widget)
    {
        return (widget.Font ?? _imageFactory.GetDefaultFont()).MeasureText(widget.Text, widget.FontSize);
    }

    public (float width, float height) MeasureText(ButtonWidget widget)
    {
        return (widget.Font ?? _imageFactory.GetDefaultFont()).MeasureText(widget.Text, widget.FontSize);
    }

    IImage? LoadImageOrNull(string name)
    {
        using Stream? stream = GetStream(name);

        if (stream == null) return null;

        return _imageFactory.FromStream(stream);
    }

    /// <summary>
    /// Matches on the end of the full resource name. The assemblies are searched in constructor
    /// order, and the first match wins. For example, "search.png" matches any resource whose name
    /// ends with that text. Returns null when no resource matches.
    /// </summary>
    Stream? GetStream(string name)
    {
        foreach (Assembly assembly in _assemblies)
        {
            foreach (var fullName in assembly.GetManifestResourceNames())
            {
                if (fullName.EndsWith(name))
                {
                    return assembly.GetManifestResourceStream(fullName);
                }
            }
        }

        return null;
    }

    public async Task<IImage?> LoadImageAsync(string url)
    {
        // Null or empty URLs are not downloaded or cached.
        if (string.IsNullOrEmpty(url)) return null;

        if (_imageByUrlCache.TryGetValue(url, out IImage? image))
        {
            return image;
        }

        try
        {
            using WebClient webClient = new WebClient();
            byte[] bytes = await webClient.DownloadDataTaskAsync(url);

            image = _imageFactory.FromStream(new MemoryStream(bytes));
            // A null decode result is returned without caching.
            if (image == null) return null;

            _imageByUrlCache[url] = image;
            return image;
        }
        catch
        {
            // Any download or decode failure becomes null and is not cached.
            return null;
        }
    }
}
