/*
 * Builds the top bar: a blue background, a title, a flash button on the left and a cart on the
 * right. The bar's height is 44 plus the platform's top safe-area inset. `UpdateCart` switches
 * between a plain cart icon when the count is zero and a white pill showing the count badge and
 * the price. When the pill first appears it can animate its width open.
 */
using Services;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

class TopMenuWidget : OverflowWidget
{
    public const float ContentHeight = 44;
    readonly ImageRepository _imageRepository;
    readonly ButtonWidget _cartEmpty;
    readonly OverflowWidget _cartFull;
    readonly TextWidget _count;
    readonly TextWidget _price;

    public TopMenuWidget(ImageRepository imageRepository, IPlatformInfo platformInfo, string title, Action toggleFlash, Action openCart)
    {
        _imageRepository = imageRepository;
        // Added to the bar height, so the 44-high content sits below the inset. The title and
        // buttons are anchored to the bottom.
        var safeAreaInsetTop = (float)platformInfo.SafeAreaInsetsTop;

        var background = new BorderWidget
        {
            FillColor = ImageRepository.ColorBlueMain,
            Radius = 6,
            LayoutParams = new LayoutParams().WithTop(-6),
        };

        var titleText = new TextWidget
        {
            Text = title,
            TextColor = new RgbaColor(255, 255, 255),
            FontSize = 17,
            Font = imageRepository.OpenSans600,
            LayoutParams = new LayoutParams().WithHeight(ContentHeight).WithBottom(0),
        };

        var flash = new ButtonWidget
        {
            Icon = imageRepository.GetImage("flash_white.png"),
            IconSize = (24, 24),
            LayoutParams = new LayoutParams().WithSize(ContentHeight, ContentHeight).WithLeft(0).WithBottom(0),
            ClickAction = toggleFlash,
        };

        _cartEmpty = new ButtonWidget
        {
            Icon = imageRepository.GetImage("tab_cart_white.png"),
            IconSize = (24, 24),
            LayoutParams = new LayoutParams().WithSize(ContentHeight, ContentHeight).WithRight(0).WithBottom(0),
            ClickAction = openCart,
        };

        var selectedBackground = new ButtonWidget
        {
            BorderFillColor = new RgbaColor(255, 255, 255),
            BorderRadius = 12,
            ClickAction = openCart,
        };

        var cartIconBlue = new ImageWidget
        {
            Image = imageRepository.GetImage("tab_cart_blue2.png"),
            LayoutParams = new LayoutParams().WithSize(24, 24).WithLeft(4),
        };

        var nonEmptyBackground = new BorderWidget
        {
            FillColor = new RgbaColor(220, 78, 65), // #DC4E41
            Radius = 7f,
            LayoutParams = new LayoutParams().WithSize(14, 14).WithLeft(17).WithBottom(15),
        };

        _count = new TextWidget
        {
            TextColor = new RgbaColor(255, 255, 255),
            FontSize = 9,
            Font = imageRepository.OpenSans600,
            LayoutParams = new LayoutParams().WithSize(24, 24).WithLeft(12).WithBottom(10),
        };

        _price = new TextWidget
        {
            TextColor = ImageRepository.ColorBlueMain,
            FontSize = 14,
            Font = imageRepository.OpenSans600,
            HorizontalTextAlignment = TextAlignment.Start,
            LayoutParams = new LayoutParams().WithLeft(33),
        };

        _cartFull = new OverflowWidget
        {
            Widgets = (selectedBackground, cartIconBlue, _price, nonEmptyBackground, _count),
            LayoutParams = new LayoutParams().WithSize(ContentHeight - 13, ContentHeight - 13).WithRight(11).WithBottom(ContentHeight - 13 - 23),
            Visible = false,
        };

        LayoutParams = new LayoutParams().WithHeight(ContentHeight + safeAreaInsetTop).WithTop(0);

        Widgets = (background, titleText, flash, _cartEmpty, _cartFull);

        // Sets the initial state: empty cart icon visible, full cart hidden.
        UpdateCart(0, 0, false);
    }

    public void UpdateCart(int count, double price, bool animated)
    {
        // A zero count only switches icons; the count and price text keep their old values.
        if (count == 0)
        {
            _cartEmpty.Visible = true;
            _cartFull.Visible = false;
            return;
        }

        // Animation runs only when the full cart is becoming visible. Later updates while it is
        // shown jump straight to the new width.
        if (_cartFull.Visible)
        {
            animated = false;
        }

        _count.Text = count.ToString();
        // The "0.00" format uses the current culture's decimal separator. For example, 12.5 gives
        // "$12.50".
        _price.Text = $"${price:0.00}";
        _cartEmpty.Visible = false;
        _cartFull.Visible = true;

        var fromWidth = ContentHeight - 13;
        // 33 matches the price's left offset, and 6 adds room after it. For example, a price 40
        // wide gives 79. The animation starts from 31, the collapsed square size.
        var toWidth = 33 + _imageRepository.MeasureText(_price).width + 6;

        if (!animated)
        {
            _cartFull.LayoutParams.WithWidth(toWidth);
            Layout();
            return;
        }

        new Animation()
            .WithDuration(400)
            .WithBounds(fromWidth, toWidth)
            .WithEasing(Animation.EaseOutBack)
            .WithBegin(() => {})
            .WithCallback(dt =>
            {
                // The eased value is cut to an integer before it is applied. An ease-out-back
                // curve can briefly go past `toWidth` before settling.
                _cartFull.LayoutParams.WithWidth((int)dt);
                Layout();
            })
            .Play();
    }
}
