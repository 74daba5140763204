/*
 * Backs an in-app web page with a title, URL, close action, optional thank-you popup, optional
 * review prompt and navigation handlers. The constructor decides once which overlays start
 * visible, then starts a timed loading indicator. Navigation events go to the caller's optional
 * callbacks, and mailto and tel links are opened through the external app service.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Utils;


namespace Misalio.Pages2
{
	internal class WebBrowserPage2ViewModel: NotifyPropertyChanged
	{
		readonly Services.IExternalAppService _externalAppService;
		readonly Func<string, bool> _onNavigating;
		readonly Action<string> _onNavigated;

		private bool _thankYouPopupVisible;
		private bool _reviewBoxVisible;

		public bool Loading { get; private set; }
		public string Title { get; }
		public string Url {get;}
		public Action Close { get; }
		/// <summary>
		/// These are typed as Action&lt;object&gt; so the view can pass raw event args; both
		/// handlers ignore any argument that is not the expected args type.
		/// </summary>
		public Action<object> Navigating {get => OnNavigating; }
		public Action<object> Navigated {get => OnNavigated; }

		public bool ThankYouPopupVisible {
			get => _thankYouPopupVisible;
			private set => Setter(ref _thankYouPopupVisible, value);
		}
		public string ThankYouPopupTitle { get; private set; }
		public string ThankYouPopupText { get; private set; }
		public Action CloseThankYouPopup => () => ThankYouPopupVisible = false;


		public bool ReviewBoxVisible {
			get => _reviewBoxVisible;
			set => Setter(ref _reviewBoxVisible, value);
		}
		public Action<int> ReviewGood { get; }
		public Action<int> ReviewBad { get; }
		public Action ReviewNotNow { get; }


		public WebBrowserPage2ViewModel(
			string title, string url,
			Action? close,
			Services.IExternalAppService externalAppService,
			(string title,string text) popup = default,
			(ReviewFeatureController? rvc, Action? resultGood, Action? resultBad) review = default,
			Func<string, bool>? onNavigating = null,
			Action<string>? onNavigated = null
		) {
			_externalAppService = externalAppService;
			_onNavigating = onNavigating;
			_onNavigated = onNavigated;

			Title = title;
			Url = url;
			Close = close;

			// The popup opens only when both title and text are non-empty, so the default tuple
			// leaves it hidden.
			if( !string.IsNullOrEmpty(popup.title) && !string.IsNullOrEmpty(popup.text) ) {
				ThankYouPopupVisible = true;
				ThankYouPopupTitle = popup.title;
				ThankYouPopupText = popup.text;
			}

			// With no controller, or when TryAutoShow returns false, the box stays hidden and the
			// three review actions stay null.
			if( review.rvc!=null && review.rvc.TryAutoShow() ) {
				ReviewBoxVisible = true;
				ReviewGood = (stars) => {
					ReviewBoxVisible = false;
					review.rvc.OnGood(stars);
					review.resultGood?.Invoke();
				};
				ReviewBad = (stars) => {
					ReviewBoxVisible = false;
					review.rvc.OnBad(stars);
					review.resultBad?.Invoke();
				};
				ReviewNotNow = () => {
					ReviewBoxVisible = false;
					review.rvc.OnNotNow();
				};
			}

			Start();
		}
		/// <summary>
		/// Loading stays on for a fixed two seconds, whatever the page does. RaiseChanged is called
		/// by hand because Loading's setter does not notify.
		/// </summary>
		async void Start() {
			Loading = true;
			RaiseChanged(nameof(Loading));
			
			await Task.Delay(2000);
			
			Loading = false;
			RaiseChanged(nameof(Loading));
		}

		private void OnNavigating(object? obj) {
			var a = obj as WebNavigatingEventArgs;
			if(a==null) return;
			// A true result from the callback cancels navigation to that URL.
			if( _onNavigating!=null )
				a.Cancel = _onNavigating.Invoke(a.Url);
			AKUtils.Trace(a.NavigationEvent, a.Source, a.Url);
			// This check runs after the callback, so these schemes are cancelled and opened
			// externally even when the callback allowed them.
			if( a.Url.StartsWith("mailto:") || a.Url.StartsWith("tel:") ) {
				_externalAppService.OpenBrowser(a.Url);
				a.Cancel = true;
			}
		}
		private void OnNavigated(object? obj) {
			var a = obj as WebNavigatedEventArgs;
			if(a==null) return;
			if( _onNavigated!=null )
				_onNavigated.Invoke(a.Url);
			AKUtils.Trace(a.NavigationEvent, a.Source, a.Url, a.Result);
		}
	}
}
