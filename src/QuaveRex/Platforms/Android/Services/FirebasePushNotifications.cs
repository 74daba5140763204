using System.Reactive.Subjects;
using Services;

namespace AK.Droid
{
    /// <summary>
    /// Plain stand-in for Firebase Cloud Messaging: a token for this install, and the data of each push
    /// notification that the user opens, handed in by the host through <see cref="Open"/>.
    /// </summary>
    public class FirebasePushNotifications : IPushNotifications
    {
        /// <summary>
        /// Open goes to the instance constructed last; before any exists, the data is dropped.
        /// </summary>
        static FirebasePushNotifications? _current;
        readonly Subject<IDictionary<string, string>> _opened = new();

        public FirebasePushNotifications()
        {
            _current = this;
        }

        /// <summary>
        /// A new token for each instance, so it is not kept between starts of the app.
        /// </summary>
        public string? Token { get; } = Guid.NewGuid().ToString("N");

        public IObservable<IDictionary<string, string>> Opened => _opened;

        /// <summary>The user opens a push notification with this data, in the app that runs.</summary>
        public static void Open(IDictionary<string, string> data) => _current?._opened.OnNext(data);
    }
}
