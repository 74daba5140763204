/*
 * Launcher activity that registers itself with the shared activity service before MAUI's own setup
 * runs.
 */
using Android.App;
using Android.OS;
using AK.Droid;
using Microsoft.Maui;

namespace QuaveRex
{
	[Activity(MainLauncher = true)]
	public class MainActivity : MauiAppCompatActivity
	{
		protected override void OnCreate(Bundle? savedInstanceState)
		{
			AndroidActivityService.Instance.SetActivity(this);
			base.OnCreate(savedInstanceState);
		}
	}
}
