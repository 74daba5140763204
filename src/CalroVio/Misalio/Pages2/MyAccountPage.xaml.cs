/*
 * Keeps the page's padding in step with the platform insets by holding a subscription only while
 * the page is visible, and passes back-button handling to PageUtils.
 */
using System.Reactive.Disposables;
using Microsoft.Maui.Controls;
using Services;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Xaml;
using Utils;
using Misalio.Views;

namespace Misalio.Pages2
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	
	public partial class MyAccountPage : ContentPage
	{
		readonly IPlatformInfo _platformInfo;
		/// <summary>
		/// Assigning a new subscription disposes the one held before, so repeated appearances never
		/// stack subscriptions.
		/// </summary>
		readonly SerialDisposable _insets = new SerialDisposable();

		public MyAccountPage(IPlatformInfo platformInfo)
		{
			_platformInfo = platformInfo;

			InitializeComponent();

			_platformInfo.SubscribeInsets(p => Padding = p).Dispose();
		}

		protected override void OnAppearing()
		{
			_insets.Disposable = _platformInfo.SubscribeInsets(p => Padding = p);
		}

		protected override void OnDisappearing()
		{
			// Setting null disposes the current subscription, so padding stops updating while the
			// page is hidden.
			_insets.Disposable = null;
		}

		protected override bool OnBackButtonPressed() => PageUtils.OnBackButtonPressed(this, base.OnBackButtonPressed);
	}
}
