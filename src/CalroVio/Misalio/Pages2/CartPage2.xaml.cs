/*
 * Code-behind of the cart page, building its XAML content when constructed.
 */
using Misalio.Views;
using Services;

namespace Misalio.Pages2;

public partial class CartPage2 : MisalioPage
{
    public CartPage2(IPlatformInfo platformInfo) : base(platformInfo)
    {
        InitializeComponent();
    }
}
