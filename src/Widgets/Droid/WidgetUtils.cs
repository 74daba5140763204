using Android.Graphics;
using Android.Views;
using Utils;
using Widgets.Core;

namespace Widgets.Droid
{
    public static class WidgetUtils
    {
        /// <summary>
        /// Keeps the view's visibility and bounds in step with the widget, and hands the view's taps
        /// to the widget, until the disposables are cleared.
        /// </summary>
        public static void BasicSubscriptions(this AWidget widget, IWidgetView view, ViewFactory factory, CompositeDisposable disposables)
        {
            var androidView = view.AndroidView;
            // A local function, so the same delegate that is added here can be removed by the
            // unsubscriber.
            void OnClick(object? sender, EventArgs e) => widget.Tap();
            androidView.Click += OnClick;
            // Set after adding the handler, because adding one makes an Android view clickable:
            // only buttons and widgets with gestures take taps.
            androidView.Clickable = widget is ButtonWidget || widget.Gestures.Count > 0;
            disposables.Add(new Unsubscriber(() => androidView.Click -= OnClick));
            widget.OnChanged(() =>
            {
                androidView.Visibility = widget.Visible ? ViewStates.Visible : ViewStates.Gone;
                androidView.SetFrame(widget.Frame);
            }, disposables);
        }

        /// <summary>Runs the action now and on each change of the widget, until the disposables are cleared.</summary>
        public static void OnChanged(this AWidget widget, Action action, CompositeDisposable disposables)
        {
            widget.Changed += action;
            disposables.Add(new Unsubscriber(() => widget.Changed -= action));
            // Runs at once so the view starts out matching the widget.
            action();
        }

        sealed class Unsubscriber(Action dispose) : IDisposable
        {
            public void Dispose() => dispose();
        }
    }

    public static class ViewExtentions
    {
        public static void SetFrame(this View view, Core.Rect frame)
        {
            // Each edge is cut to an integer on its own: X 10.6 and width 20.6 give left 10, right
            // 31, width 21.
            view.Layout((int)frame.X, (int)frame.Y, (int)(frame.X + frame.Width), (int)(frame.Y + frame.Height));
        }

        public static Color ToColor(this RgbaColor color) => new(color.R, color.G, color.B, color.A);
    }
}
