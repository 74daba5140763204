// Stand-in for .NET for Android: views, the surface view and the window manager. A view is shown when
// the host attaches it to the window; a surface view's surface is created then.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public ViewGroup.LayoutParams? LayoutParameters { get; set; }

        public bool IsAttachedToWindow { get; private set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public ViewStates Visibility { get; set; }

        public bool Clickable { get; set; }

        EventHandler? _click;

        /// <summary>A handler of taps makes the view clickable, as Android's click listener does.</summary>
        public event EventHandler? Click
        {
            add
            {
                _click += value;
                Clickable = true;
            }
            remove => _click -= value;
        }

        /// <summary>A tap on the view: raises <see cref="Click"/> when the view is clickable.</summary>
        public bool PerformClick()
        {
            // Unlike Android, which runs the click listener whether or not the view is clickable
            // and returns true only when a listener ran, the stub returns false for a
            // non-clickable view and true for a clickable one with no handler.
            if (!Clickable)
                return false;
            _click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public event EventHandler<FocusChangeEventArgs>? FocusChange;

        static View? _focused;

        public bool RequestFocus()
        {
            // Focus is always taken and true returned here; Android refuses, with false, a view
            // that is not focusable.
            if (_focused == this)
                return true;
            _focused?.ClearFocus();
            _focused = this;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            if (this is Widget.EditText)
                SoftKeyboardChanged?.Invoke();
            return true;
        }

        public void ClearFocus()
        {
            if (_focused != this)
                return;
            _focused = null;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            if (this is Widget.EditText)
                SoftKeyboardChanged?.Invoke();
        }

        /// <summary>The soft keyboard's height: it shows while a text input has the focus.</summary>
        public static int SoftKeyboardHeight => _focused is Widget.EditText { IsAttachedToWindow: true } ? 260 : 0;

        public static event Action? SoftKeyboardChanged;

        public class FocusChangeEventArgs(bool hasFocus) : EventArgs
        {
            public bool HasFocus { get; } = hasFocus;
        }

        /// <summary>Gives the view its bounds in its parent.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top || r - l != Width || b - t != Height;
            (Left, Top, Width, Height) = (l, t, r - l, b - t);
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        /// <summary>
        /// Empty here, as is SetBackgroundDrawable, so nothing is painted; Android sets the value
        /// as the view's background.
        /// </summary>
        public void SetBackgroundColor(Color color) { }

        public void SetBackgroundDrawable(Drawable? drawable) { }

        /// <summary>The host shows the view in the window.</summary>
        public void AttachToWindow()
        {
            if (IsAttachedToWindow)
                return;
            IsAttachedToWindow = true;
            OnAttachedToWindow();
        }

        /// <summary>The host takes the view out of the window.</summary>
        public void DetachFromWindow()
        {
            if (!IsAttachedToWindow)
                return;
            IsAttachedToWindow = false;
            ClearFocus();
            OnDetachedFromWindow();
        }

        protected virtual void OnAttachedToWindow() { }

        protected virtual void OnDetachedFromWindow() { }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        public void AddView(View child)
        {
            // No parent check here; Android throws when the child already has a parent.
            _children.Add(child);
            if (IsAttachedToWindow)
                child.AttachToWindow();
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children)
                child.DetachFromWindow();
            _children.Clear();
        }

        protected override void OnAttachedToWindow()
        {
            foreach (var child in _children.ToList())
                child.AttachToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            foreach (var child in _children.ToList())
                child.DetachFromWindow();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public int Width;
            public int Height;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }
        }
    }

    public interface ISurfaceHolder : IJavaObject
    {
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback : IJavaObject
    {
        void SurfaceCreated(ISurfaceHolder holder);

        void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height);

        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public class SurfaceView : View
    {
        readonly SurfaceHolder _holder = new();

        public SurfaceView(Context context) : base(context) { }

        public ISurfaceHolder Holder => _holder;

        protected override void OnAttachedToWindow()
        {
            foreach (var callback in _holder.Callbacks.ToList())
            {
                callback.SurfaceCreated(_holder);
                callback.SurfaceChanged(_holder, Format.Opaque, Width, Height);
            }
        }

        protected override void OnDetachedFromWindow()
        {
            foreach (var callback in _holder.Callbacks.ToList())
                callback.SurfaceDestroyed(_holder);
        }

        sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            public readonly List<ISurfaceHolderCallback> Callbacks = new();

            public void AddCallback(ISurfaceHolderCallback callback) => Callbacks.Add(callback);
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Always Rotation0 in this stub; Android reports the display's current rotation.
        /// </summary>
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new();
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        string? _text;

        public TextView(Context context) : base(context) { }

        public string? Text
        {
            get => _text;
            set
            {
                // An equal text raises no change here, whereas Android's setText notifies its text
                // watchers even when the text is the same.
                if (_text == value)
                    return;
                _text = value;
                OnTextChanged();
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler? TextChanged;

        public string? Hint { get; set; }

        protected virtual void OnTextChanged() { }

        public Color TextColor { get; private set; }

        public void SetTextColor(Color color) => TextColor = color;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public int SelectionStart { get; private set; }

        public int SelectionEnd { get; private set; }

        /// <summary>
        /// Stored without a range check; Android throws IndexOutOfBoundsException for positions
        /// outside the text.
        /// </summary>
        public void SetSelection(int start, int stop) => (SelectionStart, SelectionEnd) = (start, stop);

        /// <summary>The caret follows the text, as it does when typing.</summary>
        protected override void OnTextChanged()
        {
            var end = Text?.Length ?? 0;
            SetSelection(end, end);
        }
    }

    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context) { }
    }

    public class FrameLayout : Android.Views.ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public new class LayoutParams : Android.Views.ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }
}

namespace Android.Webkit
{
    public interface IValueCallback : IJavaObject
    {
    }

    /// <summary>The web views' cookie store. The web view stand-in loads nothing, so it holds no cookies.</summary>
    public sealed class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new();

        public void Flush() { }

        /// <summary>
        /// The callback is never called here; Android reports to it whether any cookie was removed.
        /// </summary>
        public void RemoveAllCookies(IValueCallback? callback) { }
    }

    public class WebSettings : Java.Lang.Object
    {
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 14) AppleWebKit/537.36 (KHTML, like Gecko) Mobile Safari/537.36";
    }

    /// <summary>A renderer stand-in: it loads and draws nothing.</summary>
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new();
    }
}
