/*
 * Polls every 200 ms after Start until camera permission is granted, then raises Changed once. If
 * permission is already held, Start returns without raising it.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.OS;
using Android.Util;
using Android.Graphics;
using Java.Nio;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Gms.Vision.Texts;
using Android.Views;


namespace CameraView.Droid
{
  internal class CameraPermissionMonitor
  {
    private bool _started;

    public event Action Changed;

    public async void Start(Context context)
    {
      if (_started)
      {
        return;
      }
      _started = true;
      if (HasPermission(context))
      {
        _started = false;
        return;
      }
      do
      {
        await Task.Delay(200);
        // Stop clears _started, so the loop exits at its next check without raising Changed.
        if (!_started)
        {
          return;
        }
      } while (!HasPermission(context));
      _started = false;
      Changed?.Invoke();
    }

    public void Stop()
    {
      _started = false;
    }

    public static bool HasPermission(Context context)
    {
      // Below API level M there are no runtime permissions, so camera access is treated as
      // granted.
      if (Build.VERSION.SdkInt < BuildVersionCodes.M)
      {
        return true;
      }
      return context.CheckSelfPermission(Android.Manifest.Permission.Camera)==Permission.Granted;
    }
  }
}
