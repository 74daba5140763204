/*
 * Ties the app window's lifecycle events to cookie persistence and navigation. Cookies are saved
 * when the window stops or is being destroyed. On resume the app returns to the start route.
 */
using Misalio;
using Misalio.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Utils;
using static Utils.CookieUtils;

namespace QuaveRex;

public partial class App : Application
{
    #region startup

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var window = base.CreateWindow(activationState);

        window.Stopped += (s, e) =>
        {
            MisalioPage.SaveCookies();
        };

        window.Resumed += (s, e) =>
        {
            // headless mode does not render UI, so no need to goto start page
            Device.StagingRun?.InvokeActionAsync(() => MainPage.Navigation.GoToAsync("//start"));
        };

        window.Destroying += (s, e) =>
        {
            MisalioPage.SaveCookies();
        };

        return window;
    }

    #endregion
}
