/*
 * Declares the platform services that shared code calls through: alerts, analytics, sign-in,
 * camera permission, opening a browser, screen metrics, push notifications, keeping the screen on,
 * sound, key-value storage, system actions and vibration. The interfaces fix only the calls. The
 * profile classes are the plain data that the sign-in calls return. Some interfaces here declare
 * no members.
 */
using System.Reactive;

namespace Services
{
    public interface IAlertService
    {
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

        Task DisplayAlert(string title, string message, string cancel);
    }

    public interface IAnalyticsService
    {
        void LogEvent(string eventName, IDictionary<string, string>? parameters);
    }

    public class AppleSignInProfile
    {
        /// <summary>
        /// UserId and Token default to empty strings rather than null; the name and email fields
        /// stay null when they are not provided.
        /// </summary>
        public string UserId { get; init; } = "";
        public string Token { get; init; } = "";
        public string? Email { get; init; }
        public string? FamilyName { get; init; }
        public string? GivenName { get; init; }
    }

    public interface IAppleSignInService
    {
        bool IsAvailable { get; }

        /// <summary>
        /// The result is nullable, so callers must handle a completed call that returns no profile.
        /// </summary>
        Task<AppleSignInProfile?> SignInAsync();
    }

    public enum PermissionState
    {
        /// <summary>
        /// Unset is the enum's first value, so a field that has never been assigned reads as Unset.
        /// </summary>
        Unset,
        Granted,
        Denied,
        NotSupported,
    }

    public interface ICameraPermissionService
    {
        IObservable<PermissionState> ObservePermissionState();

        void RequestAccess();
    }

    public interface ICopyPasteService
    {
    }

    public interface ICryptographyService
    {
    }

    public static class CryptographyExtension
    {
        /// <summary>
        /// A static, settable slot that stays null until something assigns it.
        /// </summary>
        public static ICryptographyService? Service { get; set; }
    }

    public interface IExternalAppService
    {
        void OpenBrowser(string url);
    }

    public class FacebookUserProfile
    {
        public string UserId { get; init; } = "";
        public string Token { get; init; } = "";
        public string? Email { get; init; }
        public string? FamilyName { get; init; }
        public string? GivenName { get; init; }
    }

    public interface IFacebookSdkService
    {
        Task<FacebookUserProfile?> Login();

        void Logout();
    }

    public class GoogleHelperUserProfile
    {
        public string GoogleId { get; init; } = "";
        public string Email { get; init; } = "";
    }

    public interface IGoogleHelperService
    {
        Task<GoogleHelperUserProfile?> GetProfile();
    }

    public interface IPlatformInfo
    {
        float ScreenWidth { get; }

        float ScreenHeight { get; }

        /// <summary>
        /// SubscribeInsets uses this value and SafeAreaInsetsBottom as the top and bottom padding
        /// of each page.
        /// </summary>
        double SafeAreaInsetsTop { get; }

        double SafeAreaInsetsBottom { get; }

        /// <summary>Fires when the screen size or the insets change.</summary>
        IObservable<Unit> Changed { get; }

        string GetAppVersion();
    }

    public interface IPermissionService
    {
    }

    public interface IPushNotifications
    {
        string? Token { get; }

        /// <summary>The data of each push notification that the user opens.</summary>
        IObservable<IDictionary<string, string>> Opened { get; }
    }

    public interface IScreenOnService
    {
        IDisposable UsingKeepScreenOn();
    }

    public interface ISoundService
    {
        void PlaySound(string name);
    }

    public interface IStorage
    {
        string? LoadString(string key, string? defaultValue);

        void SaveString(string key, string? value);
    }

    public interface ISystemActionsService
    {
        void OpenSystemSettingsApp();

        void Quit();

        void ClearCookies();
    }

    public interface IVibrateService
    {
        void CompleteSuccess();

        void TapLight();
    }
}
