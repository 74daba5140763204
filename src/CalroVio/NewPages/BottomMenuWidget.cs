/*
 * A bottom tab bar with barcode, cart and profile tabs on a white rounded background, plus a red
 * badge on the cart tab that shows the cart count. The bar's height is the fixed content height
 * plus the platform's bottom safe-area inset, and the tab strip is pinned to its top. Setting
 * CartInfo stores the count and refreshes the badge, which is hidden while the count is zero.
 */
using System;
using System.Linq;
using Services;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class BottomMenuWidget : OverflowWidget
{
    public const float ContentHeight = 49f;

    private readonly BorderWidget _red;
    private readonly TextWidget _count;
    private int _cartCount;

    public BottomMenuWidget(ImageRepository imageRepository, IPlatformInfo platformInfo, Action openCamera, Action openCart, Action openProfile)
    {
        // With an inset of 34, the bar is 49 + 34 = 83 tall.
        var safeBottomArea = (float)platformInfo.SafeAreaInsetsBottom;

        var back = new BorderWidget
        {
            FillColor = new RgbaColor(255, 255, 255),
            Radius = 6,
            LayoutParams = new LayoutParams().WithBottom(-6)
        };

        var barcode = CreateTabButton(imageRepository, openCamera, "tab_barcode_gray.png", "tab_barcode_blue.png");
        var cart = CreateTabButton(imageRepository, openCart, "tab_cart_gray.png", "tab_cart_blue.png");
        var person = CreateTabButton(imageRepository, openProfile, "tab_person_gray.png", "tab_person_blue2.png");

        _red = new BorderWidget
        {
            FillColor = new RgbaColor(220, 78, 65),
            Radius = 7,
            Padding = 1,
            LayoutParams = new LayoutParams().WithSize(16, 16).WithRight(0).WithTop(0)
        };

        _count = new TextWidget
        {
            TextColor = new RgbaColor(255, 255, 255),
            FontSize = 9f,
            Font = imageRepository.OpenSans600,
            LayoutParams = new LayoutParams().WithSize(26, 26).WithRight(-5).WithTop(-5)
        };
        // Adds a 32x32 overlay with the badge to the cart tab's existing children. The 16-wide
        // badge, set at the right edge, is centred 8 from that edge. The 26-wide count text, set
        // at right -5, is also centred 13 - 5 = 8 from it, so the number sits centred on the
        // badge.
        cart.Widgets = cart.Widgets.Concat(new[]
        {
            new OverflowWidget
            {
                LayoutParams = new LayoutParams().WithSize(32, 32),
                Widgets = [_red, _count]
            }
        }).ToImmutableList();

        var strip = new HorizontalGridWidget
        {
            LayoutParams = new LayoutParams().WithHeight(ContentHeight).WithTop(0),
            Widgets = [barcode, cart, person]
        };

        LayoutParams = new LayoutParams().WithHeight(ContentHeight + safeBottomArea).WithBottom(0);
        Widgets = [back, strip];

        // Hides the badge at start, because the count begins at 0.
        UpdateWidgets();
    }

    private static OverflowWidget CreateTabButton(ImageRepository imageRepository, Action? action, string icon, string selectedIcon)
    {
        // A null action gives a plain, non-clickable image of the selected icon instead of a
        // button.
        if (action == null)
        {
            return new OverflowWidget
            {
                Widgets = new ImageWidget
                {
                    Image = imageRepository.GetImage(selectedIcon),
                    LayoutParams = new LayoutParams().WithSize(28, 28)
                }
            };
        }

        return new OverflowWidget
        {
            Widgets = new ButtonWidget
            {
                Icon = imageRepository.GetImage(icon),
                IconSize = new Vector2(28, 28),
                ClickAction = action
            }
        };
    }

    public int CartInfo
    {
        get => _cartCount;
        set
        {
            _cartCount = value;
            UpdateWidgets();
        }
    }

    private void UpdateWidgets()
    {
        // Only zero hides the badge; any other value, including a negative one, is shown as its
        // digits.
        if (_cartCount == 0)
        {
            _red.Visible = false;
            _count.Visible = false;
            return;
        }
        _red.Visible = true;
        _count.Visible = true;
        _count.Text = _cartCount.ToString();
    }
}
