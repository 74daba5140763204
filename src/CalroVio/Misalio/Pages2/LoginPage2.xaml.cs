/*
 * Code-behind of the login page, building its XAML content when constructed.
 */
using Misalio.Views;
using Services;

namespace Misalio.Pages2;

public partial class LoginPage2 : MisalioPage
{
    public LoginPage2(IPlatformInfo platformInfo) : base(platformInfo)
    {
        InitializeComponent();
    }
}
