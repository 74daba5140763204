/*
 * A modal confirm dialog for a book: a card with the cover, title, both ISBNs and an earnings
 * line, an "Add to cart" button and a close cross, laid over a full-area layer that cancels when
 * tapped. Setting Info fills the texts and starts the cover load. The button passes the ISBN-13 to
 * the confirm callback. The cross and taps on the outer layer call the cancel callback. Both paths
 * clear Info and hide the widget. After awaiting, the image load compares the URL of the current
 * Info, so a download that ends after the book changed or the dialog closed is dropped.
 */
using System;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class BookDialogWidget : OverflowWidget
{
    /// <summary>
    /// Colors are given as black with alpha 204 and 102 out of 255, which is about 80% and 40%
    /// opacity.
    /// </summary>
    public static readonly RgbaColor PrimaryTextColor = (0, 0, 0, 204);
    public static readonly RgbaColor SecondaryTextColor = (0, 0, 0, 102);

    private readonly ImageRepository _imageRepository;
    private readonly Action<ISBN> _onConfirmBook;
    private readonly Action _onCancelBook;

    private readonly ImageWidget _image;
    private readonly TextWidget _title;
    private readonly TextWidget _youEarn;
    private readonly TextWidget _isbn13;
    private readonly TextWidget _isbn10;

    private BookViewModel? _info;

    public BookDialogWidget(ImageRepository imageRepository, Action<ISBN> onConfirmBook, Action onCancelBook)
    {
        _imageRepository = imageRepository;
        _onConfirmBook = onConfirmBook;
        _onCancelBook = onCancelBook;

        var back = new BorderWidget
        {
            Radius = 6,
            FillColor = new RgbaColor(255, 255, 255)
        };

        _image = new ImageWidget
        {
            ImageAlignment = ImageAlignment.OuterCenter,
            LayoutParams = new LayoutParams().WithWidth(70)
        };

        _title = new TextWidget
        {
            TextColor = PrimaryTextColor,
            FontSize = 16,
            Ellipsize = true,
            HorizontalTextAlignment = TextAlignment.Start,
            LayoutParams = new LayoutParams().WithRight(25)
        };

        _youEarn = new TextWidget
        {
            TextColor = PrimaryTextColor,
            FontSize = 14,
            Font = imageRepository.OpenSans600,
            HorizontalTextAlignment = TextAlignment.Start
        };

        // CreateTextPair assigns the readonly _isbn13 and _isbn10 through out parameters inside
        // this collection expression. It reads _imageRepository, so that field has to be set
        // earlier in the constructor.
        var info = new VerticalGridWidget
        {
            Widgets = [_title, CreateTextPair("ISBN13: ", out _isbn13), CreateTextPair("ISBN10: ", out _isbn10), _youEarn]
        };

        var dialog = new HorizontalGridWidget
        {
            Widgets = [_image, info],
            Spacing = 5,
            LayoutParams = new LayoutParams().WithHeight(85)
        };

        var addToCart = new ButtonWidget
        {
            Text = "Add to cart",
            TextColor = new RgbaColor(255, 255, 255),
            BorderFillColor = ImageRepository.ColorBlueMain,
            BorderRadius = 6,
            LayoutParams = new LayoutParams().WithHeight(48),
            ClickAction = OnConfirmBook
        };

        var addToCartStrip = new VerticalGridWidget
        {
            Widgets = [dialog, addToCart],
            Padding = 15,
            Spacing = 20
        };

        var confirmCross = new ButtonWidget
        {
            Icon = imageRepository.GetImage("close_dialog_cross.png"),
            LayoutParams = new LayoutParams().WithSize(30, 30).WithRight(10).WithTop(10),
            ClickAction = OnCancel
        };

        var wnd = new OverflowWidget
        {
            Widgets = [back, addToCartStrip, confirmCross],
            LayoutParams = new LayoutParams().WithHeight(183).WithLeft(15).WithRight(15).WithTop(69)
        };
        wnd.Gestures.Add(new SimpleClickGesture());

        Widgets = wnd;

        // A tap anywhere on the dialog's full area cancels.
        Gestures.Add(new SimpleClickGesture(OnCancel));
    }

    private void OnConfirmBook()
    {
        // Info returns _info, so the confirm callback runs only while a book is set; the dialog is
        // cleared and hidden in every case.
        if (_info != null)
            _onConfirmBook(Info!.ISBN13);
        _info = null;
        Visible = false;
    }

    private void OnCancel()
    {
        // The cancel callback runs even when no book was ever shown.
        _onCancelBook();
        _info = null;
        Visible = false;
    }

    private HorizontalGridWidget CreateTextPair(string name, out TextWidget value)
    {
        var widget = new TextWidget
        {
            Text = name,
            TextColor = SecondaryTextColor,
            FontSize = 14,
            HorizontalTextAlignment = TextAlignment.Start
        };
        _imageRepository.Hug(widget);

        value = new TextWidget
        {
            TextColor = PrimaryTextColor,
            FontSize = 14,
            HorizontalTextAlignment = TextAlignment.Start
        };

        return new HorizontalGridWidget
        {
            Widgets = [widget, value],
        };
    }

    public BookViewModel? Info
    {
        get => _info;
        set
        {
            // Setting null stores it, but the previous texts and image stay as they were.
            _info = value;
            if (value != null)
            {
                _title.Text = value.Title;
                _isbn13.Text = value.ISBN13.Value;
                _isbn10.Text = value.ISBN10.Value;
                _youEarn.Text = value.YouEarnText;

                LoadImage();
            }
        }
    }

    private async void LoadImage()
    {
        _image.Image = null;
        var url = _info?.ImageUrl;
        // With no URL the cover stays cleared and nothing is loaded.
        if (string.IsNullOrEmpty(url))
            return;

        var imageLoaded = await _imageRepository.LoadImageAsync(url);

        // Confirm and cancel set _info to null, so closing the dialog during the download also
        // discards the result.
        if (_info?.ImageUrl == url)
        {
            _image.Image = imageLoaded;
        }
    }
}
