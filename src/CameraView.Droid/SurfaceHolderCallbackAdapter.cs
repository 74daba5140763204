/*
 * Bridges the three surface holder callbacks to delegates, so the view can react to surface
 * creation, size or format change, and destruction without implementing the Java interface itself.
 * Each callback forwards its arguments unchanged to the matching delegate given at construction.
 */
using Android.Runtime;
using Android.Views;
using System;

namespace CameraView.Droid
{
  internal class SurfaceHolderCallbackAdapter : Java.Lang.Object, ISurfaceHolderCallback
  {
    private readonly Action<ISurfaceHolder> _onSurfaceCreated;
    private readonly Action<ISurfaceHolder, Android.Graphics.Format, int, int> _onSurfaceChanged;
    private readonly Action<ISurfaceHolder> _onSurfaceDestroyed;

    public SurfaceHolderCallbackAdapter(Action<ISurfaceHolder> onSurfaceCreated, Action<ISurfaceHolder, Android.Graphics.Format, int, int> onSurfaceChanged, Action<ISurfaceHolder> onSurfaceDestroyed)
    {
      _onSurfaceCreated = onSurfaceCreated;
      _onSurfaceDestroyed = onSurfaceDestroyed;
      _onSurfaceChanged = onSurfaceChanged;
    }

    public void SurfaceCreated(ISurfaceHolder holder)
    {
      _onSurfaceCreated(holder);
    }

    public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Android.Graphics.Format format, int width, int height)
    {
      _onSurfaceChanged(holder, format, width, height);
    }

    public void SurfaceDestroyed(ISurfaceHolder holder)
    {
      _onSurfaceDestroyed(holder);
    }
  }
}
