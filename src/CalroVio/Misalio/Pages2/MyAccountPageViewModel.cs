/*
 * Backs an account screen with caller-supplied navigation actions, a version label and the
 * signed-in state. The constructor wraps the navigation callbacks, takes the signed-in flag from
 * Cfg, sets Loading and starts InitAsync, which awaits CheckSavedToken before clearing Loading and
 * reading the flag again. Sign-out and delete-account both log out through Cfg, clear cookies and
 * set IsSignedIn to false. Delete-account first asks for confirmation and calls the server.
 */
using System;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Misalio.Model;
using Services;


namespace Misalio.Pages2
{
	class MyAccountPageViewModel : DefaultBaseViewModel
	{
		readonly TrackerComponent _tracker;
		readonly ICart _cart;
		readonly Cfg _cfg;
		readonly IAlertService _alertService;
		readonly ISystemActionsService _systemActionsService;
		readonly IFacebookSdkService _facebookSdkService;
		readonly IExternalAppService _externalAppService;

		public string Version { get; }

		bool _isSignedIn;
		public bool IsSignedIn {
			get { return _isSignedIn; }
			// IsDeleteAccountAvailable is also passed to Setter because its value is computed from
			// IsSignedIn.
			private set { Setter (ref _isSignedIn, value, nameof (IsSignedIn), nameof(IsDeleteAccountAvailable)); }
		}

		public bool IsDeleteAccountAvailable => IsSignedIn && MisalioDevice.RuntimePlatform == MisalioDevice.PlatformId.iOS;

		public Action Close { get; }
		public Action OpenHistory { get; }
		public Action OpenSearch { get; }
		public Action OpenCamera { get; }
		public Action OpenCart { get; }
		public Action ContactUs { get; }
		public Action Faq { get; }
		public Action Terms { get; }
		public Action ChangePasswordAction => OnChangePassword;
		public Action OpenLogin { get; }
		public Action SignOut => OnSignOut;
		public Action DeleteAccount => OnDeleteAccount;

		/// <summary>
		/// Sums the quantities rather than counting lines, so items with quantities 2 and 3 give 5.
		/// An empty cart gives 0.
		/// </summary>
		public int TotalCount { get { return _cart.Items.Sum (it => it.Quantity); } }
		public int TotalCountSize { get { return MenuViewModel.GetFontSize (TotalCount); } }

		public MyAccountPageViewModel (TrackerComponent tracker, ICart cart, Cfg cfg, IPlatformInfo platformInfo, IAlertService alertService, ISystemActionsService systemActionsService, IFacebookSdkService facebookSdkService,
																	 IExternalAppService externalAppService, System.Action openLogin, System.Action openSearch, System.Action openCamera, System.Action openCart, Action openHistory, Action openContactUs, Action openFaq, Action openTerms)
		{
			_tracker = tracker;
			_cart = cart;
			_cfg = cfg;
			_alertService = alertService;
			_systemActionsService = systemActionsService;
			_facebookSdkService = facebookSdkService;
			_externalAppService = externalAppService;

			OpenLogin = WithLoading (openLogin);

			// Close runs the same callback as OpenSearch but without the WithLoading wrapper.
			Close = openSearch;
			OpenSearch = WithLoading (openSearch);
			OpenCamera = WithLoading (openCamera);
			OpenCart = WithLoading (openCart);


			OpenHistory = WithCheckInternet (openHistory).MakeTracking (_tracker, "TransactionHistoryPressed");
			Faq = WithCheckInternet (openFaq).MakeTracking (_tracker, "FAQPressed");
			ContactUs = WithCheckInternet (openContactUs).MakeTracking (_tracker, "ContactUsPressed");
			Terms = WithCheckInternet (openTerms).MakeTracking (_tracker, "TCPressed");
			
			Version = platformInfo.GetAppVersion ();
			
			// This first value comes from Cfg before the saved token is checked; InitAsync sets it
			// again afterwards.
			IsSignedIn = _cfg.IsLoggedIn;


			Loading = true;

			if (MisalioDevice.RuntimePlatform == MisalioDevice.PlatformId.Amazon) {
				Version += "a";
			}

			// Suffix and prefix stack, so version V on Amazon against host H shows "H Va".
			if (MisalioApi.Host != "misalio.com") {
				Version = MisalioApi.Host + " " + Version;
			}

			// Not awaited, so the constructor returns while Loading is still true.
			InitAsync ();
		}

		async void InitAsync ()
		{
			await _cfg.CheckSavedToken ();
			Loading = false;
			IsSignedIn = _cfg.IsLoggedIn;
		}

		void OnSignOut ()
		{
			_tracker.TrackEvent ("SignOutPressed");
			_cfg.LogOut ();
			_systemActionsService.ClearCookies ();
			_facebookSdkService?.Logout ();
			IsSignedIn = false;
		}

		void OnChangePassword ()
		{
			_tracker.TrackEvent ("ChangePasswordPressed");
			var userId = _cfg.savedUserId;
			var token = _cfg.savedToken;
			// The saved user id and token go into the URL so the browser page opens already signed
			// in.
			var changePasswordUrl = MisalioApi.AutorizeWebUrl (userId, token, "/user/account/edit#change_password");
			_externalAppService.OpenBrowser (changePasswordUrl);
		}

		async void OnDeleteAccount ()
		{
			var message = "Are you sure you want to delete account? Your account with MISALIO and all your data will be deleted!";
			var deleteButton = "Delete anyway";
			var cancelButton = "Cancel";

			// Nothing happens unless the delete button is chosen.
			if (await _alertService.DisplayAlert ("Delete account", message, deleteButton, cancelButton)) {
				_tracker.TrackEvent ("DeleteAccountPressed");
				var userId = _cfg.savedUserId;
				var token = _cfg.savedToken;
				await MisalioApi.DeleteAccount (userId, token);
				// Local logout runs only after the awaited server deletion completes.
				_cfg.LogOut ();
				_systemActionsService.ClearCookies ();
				IsSignedIn = false;
			}
		}
	}
}
