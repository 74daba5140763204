using Microsoft.Maui.Controls;

namespace AK
{
    /// <summary>Recognizes a gesture from the presses and releases of a view.</summary>
    public abstract class GestureRecognizer
    {
        internal abstract bool OnTouch(bool pressed, DateTime time);
    }

    /// <summary>A press held for half a second or more.</summary>
    public class LongTapGestureRecognizer : GestureRecognizer
    {
        static readonly TimeSpan Duration = TimeSpan.FromMilliseconds(500);
        DateTime? _pressedAt;

        internal override bool OnTouch(bool pressed, DateTime time)
        {
            if (pressed)
            {
                _pressedAt = time;
                return false;
            }
            // A release with no press before it subtracts from null, giving null, and null >=
            // Duration is false, so it never counts as a long tap.
            var recognized = time - _pressedAt >= Duration;
            _pressedAt = null;
            return recognized;
        }
    }

    /// <summary>A view that runs an action for each gesture it recognizes, from <see cref="Start"/> until the token is cancelled.</summary>
    public class GestureView2 : ContentView
    {
        /// <summary>
        /// Starts cancelled, so touches are ignored until Start gives a live token.
        /// </summary>
        CancellationToken _token = new(canceled: true);

        public List<Tuple<GestureRecognizer, Action>> GestureRecognizers2 { get; } = new();

        public void Start(CancellationToken token) => _token = token;

        /// <summary>The platform reports a press or a release on the view.</summary>
        public void Touch(bool pressed)
        {
            if (_token.IsCancellationRequested)
                return;
            // Iterates a copy, so an action may add or remove recognizers while a touch is
            // dispatched.
            foreach (var (recognizer, action) in GestureRecognizers2.ToList())
                if (recognizer.OnTouch(pressed, DateTime.Now))
                    action();
        }
    }
}
