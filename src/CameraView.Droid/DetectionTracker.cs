/*
 * Tracker for a MultiProcessor that only writes detected barcodes and text blocks to the console.
 * Each cast sits in its own try with an empty catch, so an item that is not the cast type is
 * skipped and logging goes on.
 */
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Gms.Vision.Texts;
using Android.Runtime;
using System;

namespace CameraView.Droid
{
  internal class DetectionTracker : Tracker
  {
    public override void OnNewItem(int id, Java.Lang.Object item)
    {
      try
      {
        var barcode = item.JavaCast<Barcode>();
        Console.WriteLine($"#########    barcode: {barcode}");
      }
      catch { }
      try
      {
        var textBlock = item.JavaCast<TextBlock>();
        Console.WriteLine("#########    text-block: " + textBlock.Value);
      }
      catch { }
    }

    public override void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
    {
      try
      {
        var textBlock = item.JavaCast<TextBlock>();
        Console.WriteLine("#########    text-block: " + textBlock.Value);
      }
      catch { }
      try
      {
        var barcode = item.JavaCast<Barcode>();
        Console.WriteLine($"#########    barcode: {barcode}");
        Console.WriteLine("#########    barcode: " + barcode.DisplayValue);
      }
      catch { }
      // Also logs the text of every detected item that casts to a text block.
      var ds = detections.DetectedItems;
      for (int i = 0, n = ds.Size(); i < n; i++)
      {
        try
        {
          var textBlock = ds.ValueAt(i).JavaCast<TextBlock>();
          Console.WriteLine("#########    text-block: " + textBlock.Value);
        }
        catch { }
      }
    }
  }
}
