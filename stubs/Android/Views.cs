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

        public Drawable? Background { get; private set; }

        public bool IsAttachedToWindow { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundDrawable(Drawable? drawable) => Background = drawable;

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
            OnDetachedFromWindow();
        }

        protected virtual void OnAttachedToWindow() { }

        protected virtual void OnDetachedFromWindow() { }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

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

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
    }

    public class Display : Java.Lang.Object
    {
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
    public class FrameLayout : Android.Views.ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public new class LayoutParams : Android.Views.ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }
}
