/*
 * Code-behind of the registration and login page, building its XAML content when constructed.
 */
using Misalio.Views;
using Services;

namespace Misalio.Pages2;

public partial class RegistrationLogin2Page : MisalioPage
{
    public RegistrationLogin2Page(IPlatformInfo platformInfo) : base(platformInfo)
    {
        InitializeComponent();
    }
}
