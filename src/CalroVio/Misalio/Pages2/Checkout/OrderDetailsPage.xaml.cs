/*
 * Code-behind of the order details page, building its XAML content when constructed.
 */
using Misalio.Views;
using Services;

namespace Misalio.Pages2.Checkout;

public partial class OrderDetailsPage : MisalioPage
{
    public OrderDetailsPage(IPlatformInfo platformInfo) : base(platformInfo)
    {
        InitializeComponent();
    }
}
