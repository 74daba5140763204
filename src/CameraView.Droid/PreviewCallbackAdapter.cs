/*
 * Bridges the camera's preview callback to a delegate, passing each frame's buffer and camera
 * through unchanged.
 */
using Android.Hardware;
using System;

namespace CameraView.Droid
{
  internal class PreviewCallbackAdapter : Java.Lang.Object, Camera.IPreviewCallback
  {
    private readonly Action<byte[], Camera> _onPreviewFrame;

    public PreviewCallbackAdapter(Action<byte[], Camera> onPreviewFrame)
    {
      _onPreviewFrame = onPreviewFrame;
    }

    public void OnPreviewFrame(byte[] data, Camera camera)
    {
      _onPreviewFrame(data, camera);
    }
  }
}
