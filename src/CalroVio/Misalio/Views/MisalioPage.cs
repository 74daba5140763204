using System.Reactive.Disposables;
using Microsoft.Maui.Controls;
using Services;
using Utils;

namespace Misalio.Views
{
    /// <summary>A page of the app: kept clear of the system bars, and the hardware back button runs its back command.</summary>
    public class MisalioPage : ContentPage
    {
        readonly IPlatformInfo _platformInfo;
        /// <summary>
        /// Assigning a new subscription disposes the previous one, and setting null disposes the
        /// current one.
        /// </summary>
        readonly SerialDisposable _insets = new();

        public MisalioPage(IPlatformInfo platformInfo)
        {
            _platformInfo = platformInfo;
            // Disposed at once, so Padding follows the insets only between OnAppearing and
            // OnDisappearing.
            _platformInfo.SubscribeInsets(p => Padding = p).Dispose();
        }

        protected override void OnAppearing()
        {
            _insets.Disposable = _platformInfo.SubscribeInsets(p => Padding = p);
        }

        protected override void OnDisappearing()
        {
            _insets.Disposable = null;
        }

        protected override bool OnBackButtonPressed() => this.OnBackButtonPressed(base.OnBackButtonPressed);

        /// <summary>Writes the web pages' cookies to the device, so that the user stays signed in to them.</summary>
        public static void SaveCookies() => CookieUtils.FlushCookies();
    }
}

namespace Utils
{
    public static class CookieUtils
    {
        /// <summary>
        /// Writes the in-memory cookies of Android's CookieManager to persistent storage.
        /// </summary>
        public static void FlushCookies() => Android.Webkit.CookieManager.Instance.Flush();

        /// <summary>
        /// With a null callback, the removal is not reported back.
        /// </summary>
        public static void ClearCookies() => Android.Webkit.CookieManager.Instance.RemoveAllCookies(null);
    }
}
