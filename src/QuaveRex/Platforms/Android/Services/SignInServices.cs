// Plain stand-ins for the Google and Facebook sign-in SDKs (and for Sign in with Apple, which Android
// does not offer): the person at the device is asked whom to sign in, or cancels.
using Microsoft.Maui.Controls;
using Services;
using Utils;

namespace AK.Droid
{
    static class SignInPrompt
    {
        /// <summary>Asks for the email to sign in with; null when cancelled.</summary>
        public static async Task<string?> AskEmail(string provider)
        {
            var page = Microsoft.Maui.Controls.Application.Current!.MainPage!;
            var email = await page.DisplayPromptAsync($"{provider} sign in", $"Choose an account to continue to QuaveRex (email)", "OK", "Cancel");
            // Cancel, or anything IsEmail rejects, comes back as null.
            return email.IsEmail() ? email : null;
        }

        public static string Id(string provider, string email) => $"{provider}-{Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(email.ToLowerInvariant())))[..16]}";
    }

    public class GoogleHelperService : IGoogleHelperService
    {
        public GoogleHelperService(AndroidActivityService activityService) { }

        /// <summary>
        /// Null when the person cancels; the same email always gives the same id.
        /// </summary>
        public async Task<GoogleHelperUserProfile?> GetProfile()
        {
            var email = await SignInPrompt.AskEmail("Google");
            return email == null ? null : new GoogleHelperUserProfile { GoogleId = SignInPrompt.Id("google", email), Email = email };
        }
    }

    public class FacebookSdkService : IFacebookSdkService
    {
        readonly bool _enabled;

        /// <summary>The SDK signs in only when enabled; otherwise each sign-in is cancelled.</summary>
        public FacebookSdkService(AndroidActivityService activityService, bool enabled)
        {
            _enabled = enabled;
        }

        public async Task<FacebookUserProfile?> Login()
        {
            // When disabled there is no prompt, and the sign-in comes back null at once.
            var email = _enabled ? await SignInPrompt.AskEmail("Facebook") : null;
            // A fresh token at each login; the given name is the part of the email before "@".
            return email == null ? null : new FacebookUserProfile
            {
                UserId = SignInPrompt.Id("facebook", email),
                Token = Guid.NewGuid().ToString("N"),
                Email = email,
                GivenName = email.Split('@')[0],
            };
        }

        public void Logout() { }
    }

    public class EmptyAppleSignInService : IAppleSignInService
    {
        /// <summary>
        /// Android offers no Apple sign-in, so it is never available and always returns null.
        /// </summary>
        public bool IsAvailable => false;

        public Task<AppleSignInProfile?> SignInAsync() => Task.FromResult<AppleSignInProfile?>(null);
    }

    public class CompositeAnalyticsService : IAnalyticsService
    {
        readonly IAnalyticsService[] _services;

        public CompositeAnalyticsService(params IAnalyticsService[] services)
        {
            _services = services;
        }

        /// <summary>
        /// Services are called in order; an exception from one skips those after it.
        /// </summary>
        public void LogEvent(string eventName, IDictionary<string, string>? parameters)
        {
            foreach (var service in _services)
                service.LogEvent(eventName, parameters);
        }
    }

    /// <summary>Plain stand-in for the AppsFlyer SDK: events go to the device log.</summary>
    public class AppsFlyerAnalyticsService : IAnalyticsService
    {
        public AppsFlyerAnalyticsService(string devKey, AndroidActivityService activityService) { }

        /// <summary>
        /// Null parameters log as none; each pair prints as "[key, value]".
        /// </summary>
        public void LogEvent(string eventName, IDictionary<string, string>? parameters) =>
            Android.Util.Log.Info("AppsFlyer", $"{eventName} {string.Join(", ", parameters ?? new Dictionary<string, string>())}");
    }

    /// <summary>Plain stand-in for Firebase Analytics: events go to the device log.</summary>
    public class FirebaseAnalyticsService : IAnalyticsService
    {
        public FirebaseAnalyticsService(AndroidActivityService activityService) { }

        public void LogEvent(string eventName, IDictionary<string, string>? parameters) =>
            Android.Util.Log.Info("Firebase", $"{eventName} {string.Join(", ", parameters ?? new Dictionary<string, string>())}");
    }
}
