/*
 * View model for a sign-in screen that signs in by email and password itself and hands social
 * sign-in to caller-supplied actions, passed through WithCheckInternet. The constructor sets up
 * these actions, decides which providers to offer, fills in the last used email and starts loading
 * the cart total in the background. OnSignIn uses the Loading flag so only one request runs at a
 * time. It checks the input, calls MisalioApi.Login, stores the email and passes a Session to
 * LoginSuccess. Failures are logged and then either set NoInternet or show an alert.
 */
using Misalio.Core.Services;
using Misalio.Model;
using Services;
using System;
using System.Reactive.Disposables;
using Utils;

namespace Misalio.Pages2
{
    class LoginPage2ViewModel : DefaultBaseViewModel
    {
        private readonly Cfg _cfg;
        private readonly IAlertService _alertService;
        private readonly TrackerComponent _tracker;

        public Action Close { get; set; }

        /// <summary>
        /// Set by the owning page after construction and called only after a successful
        /// MisalioApi.Login.
        /// </summary>
        public Action<Session> LoginSuccess { get; set; }

        public Action FacebookSignIn { get; }
        public Action GoogleSignIn { get; }
        public Action AppleSignIn { get; }

        public bool IsAppleSignInAvailable { get; }
        public bool IsGoogleSignInAvailable { get; }
        public bool IsFacebookSignInAvailable { get; }

        /// <summary>
        /// True when at least one of the three providers is offered.
        /// </summary>
        public bool IsAnySignInAvailable => IsAppleSignInAvailable || IsGoogleSignInAvailable || IsFacebookSignInAvailable;

        public double TotalPrice { get; private set; }

        public string Email { get; set; }
        public string Password { get; set; }

        public Action SignIn => OnSignIn;

        public Action Register { get; }

        public Action ForgotPasswordAction { get; }

        public bool ShowLastStepEarn { get; }

        public LoginPage2ViewModel(
            IExternalAppService externalAppService,
            ICart cart,
            Misalio.Cfg cfg, IBookInfoService bookInfoService, 
            IAlertService alertService, IAppleSignInService appleSignInService,
            TrackerComponent tracker,
            Action onRegister, Action onGoogleSignIn, Action onFacebookSignIn, Action onAppleSignIn, bool showLastStepEarn)
        {
            _cfg = cfg;
            _alertService = alertService;
            _tracker = tracker;
            ShowLastStepEarn = showLastStepEarn;

            Register = () =>
            {
                _tracker.TrackEvent("RegisterFromSignInPressed");
                onRegister();
            };

            GoogleSignIn = this.WithCheckInternet(onGoogleSignIn);
            FacebookSignIn = this.WithCheckInternet(onFacebookSignIn);
            AppleSignIn = this.WithCheckInternet(onAppleSignIn);

            IsAppleSignInAvailable = appleSignInService.IsAvailable;
            // Google sign-in is hidden only when the platform is Amazon.
            IsGoogleSignInAvailable = MisalioDevice.RuntimePlatform != MisalioDevice.PlatformId.Amazon;
            IsFacebookSignInAvailable = true;

            ForgotPasswordAction = () => externalAppService.OpenBrowser("https://" + MisalioApi.Host + "/password/recovery");

            // Fills in the email that OnSignIn saved after the last successful sign-in.
            this.Email = _cfg.email;

            // Runs without being awaited, so TotalPrice stays 0 until the cart answers.
            // RaiseChanged is needed because the private setter sends no notification.
            Utils.Tasks.AsyncVoid(async () =>
            {
                TotalPrice = await cart.GetTotalOffer(bookInfoService);
                RaiseChanged(nameof(TotalPrice));
            });
        }

        private async void OnSignIn()
        {
            // Ignores repeated taps while a request is still running.
            if (this.Loading)
                return;

            Loading = true;

            // Clears Loading when the method ends by any path. The using scope is the whole
            // method, so Loading stays true while the error alert is shown.
            using var loadingScope = Disposable.Create(() => this.Loading = false);

            try
            {
                var email = this.Email;
                var password = this.Password;
                // The email is checked before the password, so an invalid email hides a missing
                // password.
                if (!email.IsEmail())
                {
                    await _alertService.DisplayAlert("Sign in", "Email is incorrect", "OK");
                    return;
                }

                if (password.IsEmpty())
                {
                    await _alertService.DisplayAlert("Sign in", "Password is required", "OK");
                    return;
                }

                var response = await MisalioApi.Login(email, password);

                AKUtils.Trace(response.userId);

                // The email is saved only after the login succeeds, so a failed attempt keeps the
                // previous value.
                _cfg.email = email;
                LoginSuccess.TryInvoke(new Session(response.userId, response.token));
                _tracker.TrackEvent("SingIn", "success", true, "type", "email");
            }
            catch (Exception exception)
            {
                CalroVioLoggerBuilder.Shared.Error(exception);

                // A lost connection sets the NoInternet flag instead of showing an alert.
                if (exception.IsNoInternetConnection())
                {
                    NoInternet = true;
                }
                else
                {
                    await _alertService.DisplayAlert("Sign in", exception.ExtractMessage(), "OK");
                }
                // A failure event is tracked for every exception, whether or not it was a lost
                // connection.
                _tracker.TrackEvent("SingIn", "success", false, "type", "email");
            }
        }
    }
}
