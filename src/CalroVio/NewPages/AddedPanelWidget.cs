/*
 * Builds a white rounded card showing a book's cover, title and price above a green "Added to
 * cart" line, and fills it from a BookViewModel. The constructor places every child at fixed
 * offsets once. Setting Info copies the title and price into their text widgets and starts an
 * asynchronous cover load. LoadImage clears the previous cover first and remembers the requested
 * URL, so a download that finishes after a newer request is thrown away.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class AddedPanelWidget : OverflowWidget
{
    private readonly ImageRepository _imageRepository;
    private readonly ImageWidget _image;
    private readonly TextWidget _title;
    private readonly TextWidget _price;
    private string? _imageUrl;

    public AddedPanelWidget(ImageRepository imageRepository)
    {
        _imageRepository = imageRepository;

        var back = new BorderWidget
        {
            Radius = 6,
            FillColor = new RgbaColor(255, 255, 255)
        };

        var imageBack = new BorderWidget
        {
            FillColor = new RgbaColor(242, 245, 250),
            Radius = 3,
            LayoutParams = new LayoutParams().WithSize(50, 67).WithLeft(15).WithTop(11)
        };

        _image = new ImageWidget
        {
            ImageAlignment = ImageAlignment.OuterCenter,
            LayoutParams = new LayoutParams().WithSize(46, 63).WithLeft(17).WithTop(13)
        };

        // Measures a two-line sample at the title's 16pt size, with letters that reach both above
        // and below the line, so the title box is exactly two full lines tall.
        var textHeight = imageRepository.Normal.MeasureText("Wbd\nqp", 16.0f).Height;

        _title = new TextWidget()
        {
            TextColor = new RgbaColor(40, 40, 40),
            Font = imageRepository.Normal,
            FontSize = 16,
            Multiline = true,
            Ellipsize = true,
            HorizontalTextAlignment = TextAlignment.Start,
            LayoutParams = new LayoutParams().WithLeft(72).WithTop(8).WithRight(15).WithHeight(textHeight)
        };

        _price = new TextWidget()
        {
            TextColor = new RgbaColor(40, 40, 40),
            FontSize = 18,
            Font = imageRepository.OpenSans600,
            HorizontalTextAlignment = TextAlignment.Start,
            LayoutParams = new LayoutParams().WithLeft(72).WithTop(58).WithSize(75, 25)
        };

        var added = new TextWidget()
        {
            Text = "Added to cart",
            TextColor = new RgbaColor(65, 189, 65),
            FontSize = 16,
            Multiline = true,
            Ellipsize = true,
            LayoutParams = new LayoutParams().WithBottom(0).WithHeight(42)
        };

        LayoutParams = new LayoutParams().WithTop(69).WithHeight(125).WithLeft(15).WithRight(15);

        Widgets = [back, imageBack, _image, _title, _price, added];
    }

    public BookViewModel Info
    {
        set
        {
            // A null value is ignored, so the previous book's title, price and cover stay on
            // screen.
            if (value != null)
            {
                _title.Text = value.Title;
                _price.Text = value.Price;
                LoadImage(value.ImageUrl);
            }
        }
    }

    /// <summary>
    /// Declared async void so the Info setter returns at once and the cover appears whenever the
    /// download completes.
    /// </summary>
    private async void LoadImage(string url)
    {
        _image.Image = null;
        // The URL is stored before awaiting, so a later call can overwrite it while this download
        // is still running.
        _imageUrl = url;

        var imageLoaded = await _imageRepository.LoadImageAsync(url);
        
        // Drops stale results: if Info sets cover A and then cover B, and A finishes last,
        // _imageUrl already holds B, so A is never shown.
        if (_imageUrl == url)
        {
            _image.Image = imageLoaded;
        }
    }
}
