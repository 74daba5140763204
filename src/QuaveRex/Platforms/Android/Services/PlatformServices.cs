/*
 * Android versions of the app's device services. Most take the shared AndroidActivityService and
 * read its Activity on each call rather than keeping one. A call made while no activity is
 * registered therefore does nothing or returns a fallback such as 0 or Unset. PlatformInfo
 * forwards ActivityChanged as its own Changed signal so that screen sizes can be read again.
 * Storage alone works without the activity, using the application context and a JSON file.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Microsoft.Maui.Controls;
using Services;
using Utils;

namespace AK.Droid
{
    /// <summary>Alerts on the page that is shown.</summary>
    public class AlertService : IAlertService
    {
        readonly AndroidActivityService _activityService;

        public AlertService(AndroidActivityService activityService)
        {
            _activityService = activityService;
        }

        /// <summary>
        /// Alerts go to the MAUI application's main page, not to the activity; Current and MainPage
        /// are taken as non-null whenever an alert is shown.
        /// </summary>
        Page Page => Microsoft.Maui.Controls.Application.Current!.MainPage!;

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => Page.DisplayAlert(title, message, accept, cancel);

        public Task DisplayAlert(string title, string message, string cancel) => Page.DisplayAlert(title, message, cancel);
    }

    public class CameraPermissionService : ICameraPermissionService
    {
        readonly AndroidActivityService _activityService;
        bool _requested;

        public CameraPermissionService(AndroidActivityService activityService)
        {
            _activityService = activityService;
        }

        /// <summary>
        /// Defer reads State again for each subscriber, so a late subscriber sees the current
        /// permission; each subscription gets one value and completes, without following later
        /// changes.
        /// </summary>
        public IObservable<PermissionState> ObservePermissionState() => Observable.Defer(() => Observable.Return(State));

        /// <summary>
        /// Granted when the activity holds the camera permission; otherwise Denied once
        /// RequestAccess has run in this process, else Unset. With no activity the check is never
        /// Granted, so it falls through to Denied or Unset.
        /// </summary>
        PermissionState State =>
            _activityService.Activity?.CheckSelfPermission(Android.Manifest.Permission.Camera) == Permission.Granted ? PermissionState.Granted
            : _requested ? PermissionState.Denied
            : PermissionState.Unset;

        public void RequestAccess()
        {
            // Set before asking, so a refusal, or a request made with no activity, reads as
            // Denied.
            _requested = true;
            _activityService.Activity?.RequestPermissions([Android.Manifest.Permission.Camera], 0);
        }
    }

    public class CopyPasteService : ICopyPasteService
    {
        public CopyPasteService(AndroidActivityService activityService) { }
    }

    public class CryptographyService : ICryptographyService
    {
    }

    /// <summary>Opens addresses in the phone's browser (or the app that takes them).</summary>
    public class ExternalAppService : IExternalAppService
    {
        readonly AndroidActivityService _activityService;

        public ExternalAppService(AndroidActivityService activityService)
        {
            _activityService = activityService;
        }

        public void OpenBrowser(string url)
        {
            // ActionView on the parsed address lets Android pick the browser or app that handles
            // it; with no activity nothing opens.
            _activityService.Activity?.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
        }
    }

    /// <summary>The screen's size in device-independent units, and its insets, once the activity is there.</summary>
    public class PlatformInfo : IPlatformInfo
    {
        readonly AndroidActivityService _activityService;
        readonly Subject<Unit> _changed = new();

        public PlatformInfo(AndroidActivityService activityService)
        {
            _activityService = activityService;
            activityService.ActivityChanged += () => _changed.OnNext(Unit.Default);
        }

        Android.Util.DisplayMetrics? Metrics => _activityService.Activity?.Resources.DisplayMetrics;

        /// <summary>
        /// Pixels divided by density give device-independent units, for example 1080 pixels at
        /// density 2.75 give about 392.7; with no activity both sizes are 0.
        /// </summary>
        public float ScreenWidth => Metrics is { } m ? m.WidthPixels / m.Density : 0;

        public float ScreenHeight => Metrics is { } m ? m.HeightPixels / m.Density : 0;

        public double SafeAreaInsetsTop => 0;

        public double SafeAreaInsetsBottom => 0;

        public IObservable<Unit> Changed => _changed;

        /// <summary>
        /// Three parts of this assembly's version, such as 1.4.2; ToString(3) leaves out the
        /// revision.
        /// </summary>
        public string GetAppVersion() => typeof(PlatformInfo).Assembly.GetName().Version!.ToString(3);
    }

    /// <summary>Keeps the screen on while any of the handed out scopes is open.</summary>
    public class ScreenOnService : IScreenOnService
    {
        readonly AndroidActivityService _activityService;
        int _users;

        public ScreenOnService(AndroidActivityService activityService)
        {
            _activityService = activityService;
        }

        public IDisposable UsingKeepScreenOn()
        {
            // Only the step from 0 to 1 adds the flag. For example, with two scopes the first adds
            // it, disposing one leaves the count at 1 and keeps it, and disposing the other
            // reaches 0 and clears it.
            if (_users++ == 0)
                _activityService.Activity?.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            // Rx's Disposable.Create runs its action only once, so disposing the same scope twice
            // lowers the count once.
            return System.Reactive.Disposables.Disposable.Create(() =>
            {
                if (--_users == 0)
                    _activityService.Activity?.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            });
        }
    }

    /// <summary>Plays the app's sounds from its embedded resources.</summary>
    public class SoundService : ISoundService
    {
        readonly AndroidActivityService _activityService;
        readonly EmbeddedResourceService _resources;

        public SoundService(AndroidActivityService activityService, EmbeddedResourceService resources)
        {
            _activityService = activityService;
            _resources = resources;
        }

        public void PlaySound(string name)
        {
            var activity = _activityService.Activity;
            // MediaPlayer is given a file path here, so the resource is copied to a file of the
            // same name in the activity's cache folder, overwriting any earlier copy; with no
            // activity or no such resource nothing plays.
            using var stream = _resources.Open(name);
            if (activity == null || stream == null)
                return;
            var path = Path.Combine(activity.CacheDir.AbsolutePath, name);
            using (var file = File.Create(path))
                stream.CopyTo(file);
            var player = new Android.Media.MediaPlayer();
            // The player releases itself when playback completes, and no other reference to it is
            // kept.
            player.Completion += (sender, e) => player.Release();
            player.SetDataSource(path);
            player.Prepare();
            player.Start();
        }
    }

    /// <summary>The app's settings, kept in a file of the app's files folder between starts.</summary>
    public class Storage : IStorage
    {
        readonly string _path = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "storage.json");
        readonly Dictionary<string, string> _values;

        public Storage()
        {
            // A missing file starts with an empty dictionary; after this, all reads come from
            // memory.
            _values = File.Exists(_path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path))! : new();
        }

        public string? LoadString(string key, string? defaultValue)
        {
            lock (_values)
                return _values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public void SaveString(string key, string? value)
        {
            lock (_values)
            {
                // Saving null removes the key, so a later load returns the caller's default.
                if (value == null)
                    _values.Remove(key);
                else
                    _values[key] = value;
                // The whole dictionary is rewritten inside the lock, so two saves cannot
                // interleave their writes to the file.
                File.WriteAllText(_path, JsonSerializer.Serialize(_values));
            }
        }
    }

    public class SystemActionsService : ISystemActionsService
    {
        readonly AndroidActivityService _activityService;

        public SystemActionsService(AndroidActivityService activityService)
        {
            _activityService = activityService;
        }

        public void OpenSystemSettingsApp()
        {
            var activity = _activityService.Activity;
            // Opens this app's own details page in system settings, addressed by package name.
            activity?.StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + activity.PackageName)));
        }

        public void Quit() => _activityService.Activity?.FinishAffinity();

        public void ClearCookies() => CookieUtils.ClearCookies();
    }

    public class VibrateService : IVibrateService
    {
        readonly AndroidActivityService _activityService;

        public VibrateService(AndroidActivityService activityService)
        {
            _activityService = activityService;
        }

        Vibrator? Vibrator => _activityService.Activity?.GetSystemService(Context.VibratorService) as Vibrator;

        /// <summary>
        /// Durations are in milliseconds; with no activity or no vibrator, nothing happens.
        /// </summary>
        public void CompleteSuccess() => Vibrator?.Vibrate(200);

        public void TapLight() => Vibrator?.Vibrate(20);
    }
}
