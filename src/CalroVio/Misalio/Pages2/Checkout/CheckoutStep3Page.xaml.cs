/*
 * Code-behind of checkout step 3, building its XAML content when constructed.
 */
using Misalio.Views;
using Services;

namespace Misalio.Pages2.Checkout;

public partial class CheckoutStep3Page : MisalioPage
{
    public CheckoutStep3Page(IPlatformInfo platformInfo) : base(platformInfo)
    {
        InitializeComponent();
    }
}
