/*
 * Code-behind of checkout step 2, building its XAML content when constructed.
 */
using Misalio.Views;
using Services;

namespace Misalio.Pages2.Checkout;

public partial class CheckoutStep2Page : MisalioPage
{
    public CheckoutStep2Page(IPlatformInfo platformInfo) : base(platformInfo)
    {
        InitializeComponent();
    }
}
