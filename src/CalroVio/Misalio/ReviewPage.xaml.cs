/*
 * Shows the review box and wires its three answers so the controller records each one first, then
 * the caller's optional action runs.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Misalio
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReviewPage : ContentPage
	{
		public ReviewPage(
			ReviewFeatureController reviewFeatureController,
			
			Action notNowAction,
			Action starsGood,
			Action starsBad
		)
		{
			InitializeComponent();

			reviewBox.IsVisible = true;
			reviewBox.ReviewGoodAction = stars =>
			{
				reviewFeatureController.OnGood(stars);
				starsGood?.Invoke();
			};
			reviewBox.ReviewBadAction = stars =>
			{
				reviewFeatureController.OnBad(stars);
				starsBad?.Invoke();
			};
			reviewBox.ReviewNotNowAction = () =>
			{
				reviewFeatureController.OnNotNow();
				notNowAction?.Invoke();
			};
		}
	}
}
