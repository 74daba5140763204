/*
 * Starts the app: awaits the optional init step, builds MainStoryboard2 from the services
 * container and the page setter, subscribes to opened push notifications, then awaits
 * RunFromStart. An exception thrown at any of these steps goes to
 * CalroVioLoggerBuilder.Shared.Error and does not escape Run.
 */
using Microsoft.Maui.Controls;
using Utils;

namespace Misalio.Storyboards
{
    /// <summary>The app's start: runs the storyboard from its first state, and from each push notification that the user opens.</summary>
    public static class MainStoryboardRunner
    {
        public static async Task Run(MisalioServicesContainer services, Action<Page> setMainPage, Func<Task>? initAsync)
        {
            try
            {
                if (initAsync != null)
                    await initAsync();
                var storyboard = new MainStoryboard2(
                    services.CameraPermission, services.Alert, services.PlatformInfo, services.SystemActions, services.GoogleHelper,
                    services.AppleSignIn, services.PushNotifications, services.Analytics, services.ExternalApp,
                    services.Config, services.Cart, services.BookInfo, services, setMainPage);
                // The subscription is made before RunFromStart is awaited, so a notification
                // opened while the start is still running is handled too. Each one runs
                // fire-and-forget through DoNotAwait, which logs its failure. With no push service
                // the ?. skips the subscription.
                services.PushNotifications?.Opened.Subscribe(data => storyboard.RunFromPushNotification(data, default).DoNotAwait());
                await storyboard.RunFromStart(default);
            }
            catch (Exception e)
            {
                CalroVioLoggerBuilder.Shared.Error(e);
            }
        }
    }
}
