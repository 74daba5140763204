/*
 * Drives the app's screen flow as a set of step handlers. Each override takes a state object from
 * MainStoryboardTemplate2, shows a page or does async work, and ends the step by calling one of
 * that state's CompleteWith methods. Most screens go through View, which keeps one cached page per
 * page type, hands it to the injected main-page setter and binds a new view model. Credentials and
 * user data pass between steps through Cfg (savedUserId, savedToken, email) and through the
 * _checkoutParams and _thankYouParams fields. SaveCheckoutParams must therefore run before the
 * checkout and PayPal steps read _checkoutParams, and SaveThankYouParams before ThankYou. The
 * sign-in handlers exchange provider profiles for a backend session and record analytics events
 * through one shared tracker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Utils;
using Microsoft.Maui.Controls;
using Widgets.Maui.Controls;
using Services;
using System.Runtime.CompilerServices;
using Misalio.Pages2;
using Misalio.Pages2.Checkout;
using Misalio.Model;
using Misalio.Core;
using Misalio.Core.Services;
using CalroVio.NewPages;

namespace Misalio.Storyboards
{
    using static AKUtils;

    /// <summary>
    /// Each override finishes its step by calling a CompleteWith method on the state it receives.
    /// That call happens at once, from a view model callback, or after awaited work.
    /// </summary>
    internal class MainStoryboard2 : MainStoryboardTemplate2
    {
        #region MainPage property

        /// <summary>
        /// Write-only. Assigning it forwards the page to the injected setter, the same path View
        /// uses, but it neither caches the page nor sets its BindingContext.
        /// </summary>
        private Page MainPage
        {
            set
            {
                _mainPageSetter(value);
            }
        }

        #endregion

        #region fields

        /// <summary>
        /// One static logger shared by every instance. Handlers log caught exceptions here instead
        /// of letting them escape.
        /// </summary>
        private static readonly Logger Log = CalroVioLoggerBuilder.Get();

        /// <summary>
        /// Holds one page instance per page type, filled on first use by View. Later visits show
        /// the same page object again with a new BindingContext. WebChangePaypal, HomePage and
        /// NotificationReviewPage build their pages directly and bypass this cache.
        /// </summary>
        private readonly Dictionary<Type, Page> _pagesCache = new Dictionary<Type, Page>();

        /// <summary>
        /// The injected callback that actually replaces the displayed page. Both View and the
        /// MainPage property end up here.
        /// </summary>
        private readonly Action<Page> _mainPageSetter;
        private readonly IAlertService _alertService;
        private readonly IPlatformInfo _platformInfo;
        private readonly ISystemActionsService _systemActionsService;
        private readonly IGoogleHelperService _googleHelperService;
        private readonly IAppleSignInService _appleSignInService;
        private readonly IPushNotifications _pushNotifications;
        private readonly IExternalAppService _externalAppService;

        /// <summary>
        /// Shared settings object that many handlers read and write: run counter, first-run flag,
        /// saved user id and token, email, market referrer, bonus code and the PayPal checkout
        /// flag.
        /// </summary>
        private readonly Cfg _cfg;

        private readonly ICart _cart;
        private readonly IBookInfoService _bookInfoService;
        /// <summary>
        /// Built in the constructor from the analytics service and passed into most view models, so
        /// every screen reports through the same tracker.
        /// </summary>
        private readonly TrackerComponent _eventTracker;
        private readonly MisalioServicesContainer _servicesContainer;

        /// <summary>
        /// Set only by SaveCheckoutParams. CheckoutStep1, CheckoutStep2, Checkout and
        /// WebChangePaypal dereference it, so they need that step to have run first.
        /// WebChangePaypal replaces its Payload after the PayPal page closes.
        /// </summary>
        private CheckoutParams _checkoutParams;
        /// <summary>
        /// Set by SaveThankYouParams and reset to null by ClearThankYouParams. ThankYou closes at
        /// once when it is null.
        /// </summary>
        private ThankYouParams _thankYouParams;

        /// <summary>
        /// One theme instance, reused by every home page controller that HomePage creates.
        /// </summary>
        private readonly MisalioTheme _theme = new MisalioTheme();

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the services, wraps analytics in a tracker and sends sessionStarted on every
        /// construction.
        /// </summary>
        public MainStoryboard2(
            ICameraPermissionService cameraPermissionService,
            IAlertService alertService, IPlatformInfo platformInfo,
            ISystemActionsService systemActionsService, IGoogleHelperService googleHelperService, IAppleSignInService appleSignInService, IPushNotifications pushNotifications,
            IAnalyticsService analytics,
            IExternalAppService externalAppService,
            Cfg cfg,
            ICart cart,
            IBookInfoService bookInfoService,
            MisalioServicesContainer servicesContainer,
            Action<Page> mainPageSetter)
        {
            _alertService = alertService;
            _platformInfo = platformInfo;
            _systemActionsService = systemActionsService;
            _googleHelperService = googleHelperService;
            _appleSignInService = appleSignInService;
            _pushNotifications = pushNotifications;
            _externalAppService = externalAppService;
            _cfg = cfg;
            _cart = cart;
            _bookInfoService = bookInfoService;
            _servicesContainer = servicesContainer;
            _mainPageSetter = mainPageSetter;

            _eventTracker = new TrackerComponent(analytics);
            _eventTracker.TrackEvent("sessionStarted");

            // FirstRun is still true here on a first launch, because IsFirstStart clears it only
            // later. This is what lets firstSession be sent once.
            if (_cfg.FirstRun)
            {
                _eventTracker.TrackEvent("firstSession");
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Shows the page for type T. The first call for a type builds the page with createFunc and
        /// caches it. Later calls ignore createFunc, so constructor arguments passed then have no
        /// effect. The setter receives the page while it still carries its previous BindingContext,
        /// and only afterwards is the new view model bound.
        /// </summary>
        void View<T>(object bindingContext, Func<T> createFunc)
            where T : Page
        {
            if (!_pagesCache.TryGetValue(typeof(T), out var page))
            {
                _pagesCache[typeof(T)] = page = createFunc();
            }

            _mainPageSetter(page);
            page.BindingContext = bindingContext;
        }

        #endregion

        #region implemented abstract members of Storyboard

        protected override void IsFirstStart(MainStoryboardTemplate2.IsFirstStartState state)
        {
            // The preload task is discarded, so it runs in the background and neither its
            // completion nor its exceptions are observed here.
            _ = new PreloadBooksComponent(_cart, _bookInfoService).StartAsync();

            _cfg.RunNumber++;

            // FirstRun is cleared before completing with yes, so every later run answers no.
            // RunNumber is incremented on every call, whichever branch is taken.
            if (_cfg.FirstRun)
            {
                _cfg.FirstRun = false;
                state.CompleteWithYes();
            }
            else
            {
                state.CompleteWithNo();
            }
            // The install referrer is tracked after the state has already completed. Any exception
            // from reading MarketRef or tracking is logged and swallowed, so it cannot escape the
            // handler.
            try
            {
                var marketRef = _cfg.MarketRef;
                if (marketRef != null)
                {
                    _eventTracker.TrackEvent("INSTALL_REFERRER", "INSTALL_REFERRER", marketRef);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            // Runs on every start, after the first-start answer and the referrer tracking.
            _cfg.CheckSavedToken();
        }

        /// <summary>
        /// The first-run tutorial and the regular tutorial share one handler, so both show the same
        /// page.
        /// </summary>
        protected override void FirstTutorial(MainStoryboardTemplate2.TutorialState state)
        {
            Tutorial(state);
        }

        protected override void Tutorial(MainStoryboardTemplate2.TutorialState state)
        {
            View(
                new TutorialPage2ViewModel(
                    () =>
                    {
                        // Closing the tutorial is the only way this step completes.
                        state.CompleteWithClose();
                    },
                    _eventTracker),
                () => new TutorialPage2(_platformInfo, _eventTracker)
                );
        }

        /// <summary>
        /// Each callback passed to the account view model is a CompleteWith method group of the
        /// state, so a tap on the account page chooses the next step directly. Note that
        /// openContactUs maps to OpenContacts and openFaq to OpenUserGuide.
        /// </summary>
        protected override void ProfileTab(MainStoryboardTemplate2.ProfileTabState state)
        {
            _eventTracker.TrackEvent("MyAccountOpened");

            View(
                new MyAccountPageViewModel(
                    _eventTracker,
                    _cart,
                    _cfg,
                    _platformInfo,
                    _alertService, _systemActionsService, _servicesContainer.FacebookSdk, _externalAppService,
                    openLogin: state.CompleteWithOpenLogin,
                    openSearch: state.CompleteWithOpenSearch,
                    openCamera: state.CompleteWithOpenCamera,
                    openCart: state.CompleteWithOpenCart,
                    openHistory: state.CompleteWithOpenHistory,
                    openContactUs: state.CompleteWithOpenContacts,
                    openFaq: state.CompleteWithOpenUserGuide,
                    openTerms: state.CompleteWithOpenTerms
                ),
                () => new MyAccountPage(_platformInfo)
                );
        }

        /// <summary>
        /// Shows a static server page on the API host. Its close callback is the only exit from the
        /// step.
        /// </summary>
        protected override void WebUserGuide(MainStoryboardTemplate2.WebUserGuideState state)
        {
            View(
                new WebBrowserPage2ViewModel(
                    "User guide",
                    $"https://{MisalioApi.Host}/api/page?type=UserGuide&is_mobile_app=true",
                    () => state.CompleteWithClose(),
                    _externalAppService
                    ),
                () => new WebBrowserPage2(_platformInfo)
                );
        }

        /// <summary>
        /// Same web page component as the user guide, pointed at the contact page.
        /// </summary>
        protected override void WebContacts(MainStoryboardTemplate2.WebContactsState state)
        {
            View(
                new WebBrowserPage2ViewModel(
                    "Contacts",
                    $"https://{MisalioApi.Host}/api/page?type=ContactUs&is_mobile_app=true",
                    () => state.CompleteWithClose(),
                    _externalAppService
                    ),
                () => new WebBrowserPage2(_platformInfo)
                );
        }

        /// <summary>
        /// The URL is authorized with the credentials saved in Cfg, so it relies on
        /// SaveCheckoutParams or Checkout having stored them. The extra tuple gives the page a
        /// review controller plus good and bad review completions, which lets this step also exit
        /// toward the review branches.
        /// </summary>
        protected override void WebTransactionsHistory(MainStoryboardTemplate2.WebTransactionsHistoryState state)
        {
            var url = MisalioApi.AutorizeWebUrl(_cfg.savedUserId, _cfg.savedToken, "/user/orders/buyback?is_mobile_app=true");

            View(
                new WebBrowserPage2ViewModel(
                    "Transactions History",
                    url,
                    () => state.CompleteWithClose(),
                    _externalAppService,
                    default,
                    (new ReviewFeatureController(_cfg, _eventTracker), state.CompleteWithReviewGood, state.CompleteWithReviewBad)
                    ),
                () => new WebBrowserPage2(_platformInfo)
                );
        }

        /// <summary>
        /// Uses the same contact URL as WebContacts but completes its own state type, which is
        /// reached from the bad-review path.
        /// </summary>
        protected override void BadReviewWebContacts(MainStoryboardTemplate2.BadReviewWebContactsState state)
        {
            View(
                new WebBrowserPage2ViewModel(
                    "Contacts",
                    $"https://{MisalioApi.Host}/api/page?type=ContactUs&is_mobile_app=true",
                    () => state.CompleteWithClose(),
                    _externalAppService
                    ),
                () => new WebBrowserPage2(_platformInfo)
                );
        }

        /// <summary>
        /// Static terms page. The checkout variant, WebCheckoutTerms, differs only in carrying the
        /// session through close.
        /// </summary>
        protected override void WebTerms(MainStoryboardTemplate2.WebTermsState state)
        {
            View(
                new WebBrowserPage2ViewModel(
                    "Terms and conditions",
                    $"https://{MisalioApi.Host}/api/page?type=TermsAndConditions&is_mobile_app=true",
                    () => state.CompleteWithClose(),
                    _externalAppService
                    ),
                () => new WebBrowserPage2(_platformInfo)
            );
        }

        #region paypal

        /// <summary>
        /// Opens the PayPal identity flow on a page built fresh each time rather than taken from
        /// the cache. The session and paypalIdentityUrl both come from _checkoutParams.
        /// </summary>
        protected override void WebChangePaypal(MainStoryboardTemplate2.WebChangePaypalState state)
        {
            _eventTracker.TrackEvent("WebChangePaypal");
            var userId = _checkoutParams.Session.userId;
            var token = _checkoutParams.Session.token;

            var url = MisalioApi.AutorizeWebUrl(userId, token, _checkoutParams.Payload.meta.paypalIdentityUrl + "&is_mobile_app=true");

            // Cookies are cleared before the page loads, so the web flow starts without cookies
            // left by an earlier browser session.
            _systemActionsService.ClearCookies();
            // Reloads the user payload from the server, so later checkout steps see the PayPal
            // data just linked, and then completes. If the reload fails, the error is logged and
            // the old payload is kept, but the state still closes.
            async void DoClose()
            {
                try
                {
                    _checkoutParams.Payload = await MisalioApi.ValidateUser(_checkoutParams.Session);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                state.CompleteWithClose();
            }
            // Detects the redirect back from PayPal. The URL must contain the identity callback
            // path and parse to a URI whose host does not contain paypal. It then marks PayPal as
            // the checkout method, waits one second and closes through DoClose.
            async void OnNavigating(string url)
            {
                if (url.Contains("/paypal/process/identity") && Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var uri) && !uri.Host.Contains("paypal"))
                {
                    _cfg.Checkout_IsPaypalMethod = true;
                    await Task.Delay(1000);
                    DoClose();
                }
            }
            var viewModel = new WebBrowserPage2ViewModel(
                    "Paypal",
                    url,
                    DoClose,
                    _externalAppService,
                    default,
                    default,
                    null,
                    OnNavigating
                    );
            // Created directly rather than through View, so each visit gets a new page and the
            // cached WebBrowserPage2 used by the other web steps is left alone.
            var page = new WebBrowserPage2(_platformInfo);
            _mainPageSetter(page);
            page.BindingContext = viewModel;
        }

        #endregion

        #region root activity

        /// <summary>
        /// Hosts the controller's widget in a WidgetsHostPage, with the hardware back button wired
        /// to the controller. It then awaits the controller's run with this state.
        /// </summary>
        protected override async void HomePage(MainStoryboardTemplate2.HomePageState state)
        {
            var controller = new HomePageController(_servicesContainer, _eventTracker);
            controller.Page.Theme = _theme;

            var hostPage = new WidgetsHostPage()
            {
                ContentWidget = controller.Page,
                BackPressedCommand = controller.HardwareClose
            };
            MainPage = hostPage;
            await controller.RunAsync(state);
            // Runs only after RunAsync returns, and detaches the widget so the host page no longer
            // holds the finished controller's content.
            hostPage.ContentWidget = null;
        }

        /// <summary>
        /// The overload without push parameters passes null. Both overloads redirect straight to
        /// home without showing anything.
        /// </summary>
        protected override void SearchTab(MainStoryboardTemplate2.SearchTabState state)
        {
            SearchTab(state, null);
        }

        protected override void SearchTab(MainStoryboardTemplate2.SearchTabState state, NotificationParams push)
        {
            state.CompleteWithOpenHome();
        }

        /// <summary>
        /// Redirects to home at once, like SearchTab.
        /// </summary>
        protected override async void CameraTab(MainStoryboardTemplate2.CameraTabState state)
        {
            state.CompleteWithOpenHome();
        }

        /// <summary>
        /// Tracks the cart opening with its item count, then shows the cart page.
        /// </summary>
        protected override async void CartTab(MainStoryboardTemplate2.CartTabState state)
        {
            _eventTracker.TrackEvent("CartOpened", "ItemsCount", _cart.GetTotalQuantity());

            var vm = new CartPage2ViewModel(
                _eventTracker, _cart, _bookInfoService, _alertService,
                () => state.CompleteWithOpenConditionInfo(),
                () => state.CompleteWithOpenCheckout(),
                () => state.CompleteWithOpenSearch(),
                () => state.CompleteWithOpenCamera(),
                () => state.CompleteWithOpenProfile()
                );
            View(
                vm,
                () => new CartPage2(_platformInfo)
                );

            // Keeps the handler alive until one of the view model's callbacks completes the state,
            // so Deinit runs after the step ends, whichever exit was taken.
            await state.GetResult();

            vm.Deinit();
        }

        /// <summary>
        /// Condition info page. Closing it is its only exit.
        /// </summary>
        protected override void ConditionInfo(MainStoryboardTemplate2.ConditionInfoState state)
        {
            View(
                new ConditionInfoPageViewModel(
                    () => state.CompleteWithClose(),
                    _externalAppService
                    ),
                () => new ConditionInfoPage(_platformInfo)
                );
        }

        /// <summary>
        /// Checks the login in the background, so the handler returns before the answer. Yes
        /// requires Cfg.IsLoggedIn and a successful server validation of the saved token. If Cfg
        /// reports logged out, validation is skipped. If validation returns false or throws
        /// (logged), the step completes with no.
        /// </summary>
        protected override void IsLoggedIn(MainStoryboardTemplate2.IsLoggedInState state)
        {
            // The session is captured from Cfg before the async work, so the yes result carries
            // the credentials that were actually validated.
            Session session = new Session(_cfg.savedUserId, _cfg.savedToken);
            Tasks.Async(async () =>
            {
                try
                {
                    var isLoggedIn = _cfg.IsLoggedIn;
                    if (isLoggedIn)
                    {
                        isLoggedIn = await MisalioApi.ValidateToken(session.userId, session.token);
                    }
                    if (isLoggedIn)
                    {
                        state.CompleteWithYes(session);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                state.CompleteWithNo();
            }).DoNotAwait();
        }

        /// <summary>
        /// All six IsUserCompleted overloads funnel into IsUserCompletedImpl. A Google profile goes
        /// in the third argument, a Facebook profile in the fourth, and a missing one is null.
        /// </summary>
        protected override void IsUserCompleted2(MainStoryboardTemplate2.IsUserCompletedState state, Session session)
        {
            IsUserCompletedImpl(state, session, null, null);
        }

        protected override void IsUserCompleted2(MainStoryboardTemplate2.IsUserCompletedState state, Session session, FacebookUserProfile facebookProfile)
        {
            IsUserCompletedImpl(state, session, null, facebookProfile);
        }

        protected override void IsUserCompleted2(MainStoryboardTemplate2.IsUserCompletedState state, Session session, GoogleHelperUserProfile googleProfile)
        {
            IsUserCompletedImpl(state, session, googleProfile, null);
        }

        /// <summary>
        /// Same mapping as IsUserCompleted2, kept for the non-2 state transitions.
        /// </summary>
        protected override void IsUserCompleted(MainStoryboardTemplate2.IsUserCompletedState state, Session session)
        {
            IsUserCompletedImpl(state, session, null, null);
        }

        protected override void IsUserCompleted(MainStoryboardTemplate2.IsUserCompletedState state, Session session, GoogleHelperUserProfile googleProfile)
        {
            IsUserCompletedImpl(state, session, googleProfile, null);
        }

        protected override void IsUserCompleted(MainStoryboardTemplate2.IsUserCompletedState state, Session session, FacebookUserProfile facebookProfile)
        {
            IsUserCompletedImpl(state, session, null, facebookProfile);
        }

        /// <summary>
        /// Registers the device's push token, then loads user data with ValidateUser and completes
        /// with a CheckoutParams built from the session, that payload and whichever profile was
        /// given. Any exception, including one from push registration, is logged and ends in
        /// CompleteWithError, so a push failure also fails this step.
        /// </summary>
        protected async void IsUserCompletedImpl(MainStoryboardTemplate2.IsUserCompletedState state, Session session, GoogleHelperUserProfile googleProfile, FacebookUserProfile facebookProfile)
        {
            try
            {
                // A missing push service or a null token skips registration entirely and goes
                // straight to validation.
                var pushToken = _pushNotifications?.Token;
                if (pushToken != null)
                {
                    // Only iOS (APNS) and Android (FCM) register a token. Any other platform falls
                    // through the switch without registering.
                    switch (Microsoft.Maui.Controls.Device.RuntimePlatform)
                    {
                        case Microsoft.Maui.Controls.Device.iOS:
                            await MisalioApi.AddPushId(session, pushToken, PushIdType.APNS_TYPE_ID);
                            break;
                        case Microsoft.Maui.Controls.Device.Android:
                            await MisalioApi.AddPushId(session, pushToken, PushIdType.FCM_TYPE_ID);
                            break;
                    }
                }
                var request = await MisalioApi.ValidateUser(session);
                state.CompleteWithYes(new CheckoutParams(session, request, googleProfile, facebookProfile));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                state.CompleteWithError();
            }
        }

        #endregion

        #region login

        /// <summary>
        /// The 2 sign-in variants reuse the same handlers as their plain versions.
        /// </summary>
        protected override void FacebookSignIn2(MainStoryboardTemplate2.FacebookSignInState state)
        {
            FacebookSignIn(state);
        }

        protected override void GoogleSignIn2(MainStoryboardTemplate2.GoogleSignInState state)
        {
            GoogleSignIn(state);
        }

        protected override void AppleSignIn2(MainStoryboardTemplate2.AppleSignInState state)
        {
            AppleSignIn(state);
        }

        /// <summary>
        /// Login and Login2 differ only in showLastStepEarn: true for Login and false for Login2.
        /// Registration and Registration2 split the same way.
        /// </summary>
        protected override void Login(MainStoryboardTemplate2.LoginState state)
        {
            LoginImpl(state, true);
        }

        protected override void Login2(MainStoryboardTemplate2.LoginState state)
        {
            LoginImpl(state, false);
        }

        protected override void Registration(MainStoryboardTemplate2.RegistrationState state)
        {
            RegistrationImpl(state, true);
        }

        protected override void Registration2(MainStoryboardTemplate2.RegistrationState state)
        {
            RegistrationImpl(state, false);
        }

        protected override void SaveCheckoutParams2(MainStoryboardTemplate2.SaveCheckoutParamsState state, CheckoutParams checkoutParams)
        {
            SaveCheckoutParams(state, checkoutParams);
        }

        /// <summary>
        /// Close and LoginSuccess are set through the object initializer rather than the
        /// constructor. A successful login hands its argument straight to CompleteWithLoginSuccess.
        /// </summary>
        protected void LoginImpl(MainStoryboardTemplate2.LoginState state, bool showLastStepEarn)
        {
            View(
                new LoginPage2ViewModel(
                    _externalAppService,
                    _cart,
                    _cfg,
                    _bookInfoService,
                    _alertService,
                    _appleSignInService,
                    _eventTracker,
                    () => state.CompleteWithOpenRegistration(),
                    () => state.CompleteWithGoogleSignIn(),
                    () => state.CompleteWithFacebookSignIn(),
                    () => state.CompleteWithAppleSignIn(),
                    showLastStepEarn
                    )
                {
                    Close = () => state.CompleteWithClose(),
                    LoginSuccess = arg => state.CompleteWithLoginSuccess(arg)
                },
                () => new LoginPage2(_platformInfo)
            );
        }

        /// <summary>
        /// Both of the first two callbacks complete with close. Only a finished registration moves
        /// on, carrying the new session.
        /// </summary>
        protected void RegistrationImpl(MainStoryboardTemplate2.RegistrationState state, bool showLastStepEarn)
        {
            View(
                new RegistrationLogin2ViewModel(
                    _alertService,
                    _cart,
                    _cfg,
                    _bookInfoService,
                    _eventTracker,
                    () => state.CompleteWithClose(),
                    () => state.CompleteWithClose(),
                    (Session session) => state.CompleteWithRegistrationCompleted(session),
                    showLastStepEarn
                    ),
                () => new RegistrationLogin2Page(_platformInfo)
            );
        }
        /// <summary>
        /// A null profile is treated as the user cancelling. Otherwise the Google id and email are
        /// exchanged for a backend session. This is the only sign-in call here that also passes
        /// MarketRef.
        /// </summary>
        protected override async void GoogleSignIn(MainStoryboardTemplate2.GoogleSignInState state)
        {
            try
            {
                var profile = await _googleHelperService.GetProfile();
                if (profile == null)
                {
                    state.CompleteWithCancel();
                    return;
                }
                var session = await MisalioApi.AuthorizeOAuth(new AuthorizeOAuthRequest()
                {
                    socialId = profile.GoogleId,
                    email = profile.Email,
                    provider = "google"
                }, _cfg.MarketRef);
                // The email is stored only when it passes the IsEmail check, so an invalid
                // provider email never overwrites the saved one.
                if (profile.Email.IsEmail())
                {
                    _cfg.email = profile.Email;
                }
                _eventTracker.TrackEvent("SingIn", "success", "true", "type", "Google");
                state.CompleteWithContinue(session, profile);
            }
            catch (Exception ex)
            {
                // An alert is shown only when a non-blank message can be extracted. The failure
                // event and the cancel completion happen either way.
                Log.Error(ex);
                var message = ex.ExtractMessage();
                if (!string.IsNullOrWhiteSpace(message))
                {
                    await _alertService.DisplayAlert("Google sign in", message, "OK");
                }
                _eventTracker.TrackEvent("SingIn", "success", "false", "type", "Google");
                state.CompleteWithCancel();
            }
        }

        /// <summary>
        /// A null profile completes with cancel. The email goes to the server only when valid,
        /// otherwise null. Unlike Google, the step completes with the session alone, without the
        /// profile.
        /// </summary>
        protected override async void AppleSignIn(MainStoryboardTemplate2.AppleSignInState state)
        {
            try
            {
                var profile = await _appleSignInService?.SignInAsync();
                if (profile == null)
                {
                    state.CompleteWithCancel();
                    return;
                }
                var session = await MisalioApi.AuthorizeOAuth(new AuthorizeOAuthRequest()
                {
                    socialId = profile.UserId,
                    apple_token = profile.Token,
                    email = profile.Email.IsEmail() ? profile.Email : null,
                    family_name = profile.FamilyName,
                    given_name = profile.GivenName,
                    provider = "apple"
                });
                if (profile.Email.IsEmail())
                {
                    _cfg.email = profile.Email;
                }
                _eventTracker.TrackEvent("SingIn", "success", "true", "type", "Apple");
                state.CompleteWithContinue(session);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                var message = ex.ExtractMessage();
                if (!string.IsNullOrWhiteSpace(message))
                {
                    await _alertService.DisplayAlert("Apple sign in", message, "OK");
                }
                _eventTracker.TrackEvent("SingIn", "success", "false", "type", "Apple");
                state.CompleteWithCancel();
            }
        }

        /// <summary>
        /// Uses the native Facebook SDK when the services container provides one. Otherwise it
        /// falls back to a web sign-in page that watches navigation for the token URL.
        /// </summary>
        protected override async void FacebookSignIn(MainStoryboardTemplate2.FacebookSignInState state)
        {
            if (_servicesContainer.FacebookSdk != null)
            {
                try
                {
                    var profile = await _servicesContainer.FacebookSdk.Login();
                    if (profile == null)
                    {
                        // A null profile from the SDK completes with close. This state has no
                        // cancel outcome, and errors below also close.
                        state.CompleteWithClose();
                        return;
                    }
                    var session = await MisalioApi.AuthorizeOAuth(new AuthorizeOAuthRequest()
                    {
                        provider = "facebook",
                        socialId = profile.UserId,
                        facebook_token = profile.Token,
                        email = profile.Email.IsEmail() ? profile.Email : null,
                        family_name = profile.FamilyName,
                        given_name = profile.GivenName
                    });
                    if (profile.Email.IsEmail())
                    {
                        _cfg.email = profile.Email;
                    }
                    _eventTracker.TrackEvent("SingIn", "success", "true", "type", "FacebookSdk");
                    state.CompleteWithContinue(session, profile);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    var message = ex.ExtractMessage();
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        await _alertService.DisplayAlert("Facebook Login", message, "OK");
                    }
                    _eventTracker.TrackEvent("SingIn", "success", "false", "type", "FacebookSdk");
                    state.CompleteWithClose();
                }
            }
            else
            {
                // The web fallback completes with continue only when the token URL yields a
                // session. Otherwise the user leaves through the page's close callback.
                View(
                    new WebBrowserPage2ViewModel(
                        "Facebook sign in",
                        $"https://{MisalioApi.Host}/connect/facebook?is_mobile_app=true&_destination=/api/user/token/retrieve",
                        () => state.CompleteWithClose(),
                        _externalAppService,
                        onNavigating: (url) =>
                        {
                            // Only the part before the first question mark is traced, which keeps
                            // query values such as the token out of the trace.
                            Trace("Navigating:" + url.Split('?')[0]);
                            if (url.Contains("api/user/token/retrieve"))
                            {
                                try
                                {
                                    // Parses the query by splitting after the first ?, then on &,
                                    // then each pair on = or #, keyed by the first piece with the
                                    // second piece unescaped. For example, ?user=12&token=ab%20c
                                    // gives user=12 and token=ab c. A pair without =, a repeated
                                    // key, or a missing user or token key throws here. Each such
                                    // error is caught and logged, and the page stays open.
                                    var dictionary = url.Split('?').Skip(1).SelectMany(it => it.Split('&')).Select(it => it.Split('=', '#')).ToDictionary(it => it[0], it => Uri.UnescapeDataString(it[1]));
                                    if (dictionary.Count > 0)
                                    {
                                        _eventTracker.TrackEvent("SingIn", "success", "true", "type", "FB");
                                        state.CompleteWithContinue(new Session(dictionary["user"], dictionary["token"]), null);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex);
                                }
                            }
                            // Returns false for every URL, including the matched token URL.
                            return false;
                        }
                        ),
                    () => new WebBrowserPage2(_platformInfo)
                );
            }
        }

        /// <summary>
        /// Stores the params for the later checkout steps and copies the session credentials into
        /// Cfg. IsLoggedIn, the transaction history and the thank-you URLs read them from there.
        /// The email is copied only when it is valid.
        /// </summary>
        protected override void SaveCheckoutParams(MainStoryboardTemplate2.SaveCheckoutParamsState state, CheckoutParams checkoutParams)
        {
            _checkoutParams = checkoutParams;

            _cfg.savedUserId = checkoutParams.Session.userId;
            _cfg.savedToken = checkoutParams.Session.token;

            if (checkoutParams.Payload.data.email.IsEmail())
            {
                _cfg.email = checkoutParams.Payload.data.email;
            }

            state.CompleteWithNext();
        }

        #endregion

        #region checkout

        /// <summary>
        /// Prefills the user form from the validated payload. The next callback ignores its
        /// argument and simply completes with next.
        /// </summary>
        protected override void CheckoutStep1(MainStoryboardTemplate2.CheckoutStep1State state)
        {
            View(
                new CompleteUserPage2ViewModel(
                    _alertService,
                    _cfg,
                    state.CompleteWithBack,
                    _ => state.CompleteWithNext(),
                    _checkoutParams.Session, _checkoutParams.Payload.data.firstName, _checkoutParams.Payload.data.lastName, _checkoutParams.Payload.data.email, _checkoutParams.Payload.data.address1, _checkoutParams.Payload.data.address2, _checkoutParams.Payload.data.city, _checkoutParams.Payload.data.state, _checkoutParams.Payload.data.zip, _checkoutParams.Payload.data.phone
                    ),
                () => new CompleteUserPage2(_platformInfo)
                );
        }

        /// <summary>
        /// Receives the whole checkout params object, so edits it makes to it are visible to the
        /// later steps.
        /// </summary>
        protected override void CheckoutStep2(MainStoryboardTemplate2.CheckoutStep2State state)
        {
            View(
                new CheckoutStep2ViewModel(
                    _alertService,
                    _eventTracker,
                    _checkoutParams,
                    state.CompleteWithBack,
                    state.CompleteWithNext
                    ),
                () => new CheckoutStep2Page(_platformInfo)
                );
        }

        /// <summary>
        /// Without an explicit session, the one stored by SaveCheckoutParams is used.
        /// </summary>
        protected override void Checkout(MainStoryboardTemplate2.CheckoutState state)
        {
            Checkout(state, _checkoutParams.Session);
        }

        /// <summary>
        /// Saves the given session to Cfg again, since it can differ from the one in
        /// _checkoutParams when a step passes it in directly.
        /// </summary>
        protected override void Checkout(MainStoryboardTemplate2.CheckoutState state, Session session)
        {
            _eventTracker.TrackEvent("CheckoutOpened");

            _cfg.savedUserId = session.userId;
            _cfg.savedToken = session.token;


            // The PayPal email is passed only when the payload marks it as confirmed. Otherwise an
            // empty string is passed.
            var paypalEmail = _checkoutParams.Payload.data.paypalEmailConfirmed ? _checkoutParams.Payload.data.paypalEmail : "";

            // The session is passed on to order details and terms and comes back when they close,
            // so Checkout can be re-entered with it. OpenThankYou packs its three values into
            // ThankYouParams for SaveThankYouParams.
            View(
                new CheckoutStep3ViewModel(
                    _cart,
                    _cfg,
                    _bookInfoService,
                    _alertService,
                    _eventTracker,
                    session,
                    paypalEmail,
                    () => state.CompleteWithOpenOrderDetails(session),
                    () => state.CompleteWithOpenTerms(session),
                    () => state.CompleteWithChangePaypal()
                )
                {
                    Close = () => state.CompleteWithBack(),
                    OpenThankYou = (s, t, o) => state.CompleteWithOpenThankYou(new ThankYouParams(s, t, o))
                },
                () => new CheckoutStep3Page(_platformInfo)
            );
        }

        /// <summary>
        /// Tracks the item count on opening. The session is returned on close so checkout resumes
        /// with the same credentials.
        /// </summary>
        protected override void OrderDetails(MainStoryboardTemplate2.OrderDetailsState state, Session session)
        {
            _eventTracker.TrackEvent("OrdersDetailOpened", "ItemsCount", _cart.GetTotalQuantity());

            View(
                new OrderDetailsViewModel(
                    () => state.CompleteWithClose(session),
                    _cart,
                    _bookInfoService),
                () => new OrderDetailsPage(_platformInfo)
            );
        }

        /// <summary>
        /// Same terms page as WebTerms, but closing carries the session back to the checkout step.
        /// </summary>
        protected override void WebCheckoutTerms(MainStoryboardTemplate2.WebCheckoutTermsState state, Session session)
        {
            View(
                new WebBrowserPage2ViewModel(
                    "Terms and conditions",
                    $"https://{MisalioApi.Host}/api/page?type=TermsAndConditions&is_mobile_app=true",
                    () => state.CompleteWithClose(session),
                    _externalAppService
                    ),
                () => new WebBrowserPage2(_platformInfo)
            );
        }

        /// <summary>
        /// Stores the params for ThankYou to read, then moves on.
        /// </summary>
        protected override void SaveThankYouParams(MainStoryboardTemplate2.SaveThankYouParamsState state, ThankYouParams thankYouParams)
        {
            _thankYouParams = thankYouParams;
            state.CompleteWithNext();
        }

        /// <summary>
        /// With no saved params it closes at once. Otherwise it first allows the review prompt,
        /// then shows the order page, authorized with the credentials saved in Cfg, under a header
        /// that names the order id.
        /// </summary>
        protected override void ThankYou(MainStoryboardTemplate2.ThankYouState state)
        {
            if (_thankYouParams == null)
            {
                state.CompleteWithClose();
                return;
            }
            var review = new ReviewFeatureController(_cfg, _eventTracker);
            review.AllowReview();
            var orderId = _thankYouParams.OrderId;
            var url = MisalioApi.AutorizeWebUrl(_cfg.savedUserId, _cfg.savedToken, $"/user/sell/order/{orderId}?is_mobile_app=true");
            View(
                new WebBrowserPage2ViewModel(
                    "Transactions History",
                    url,
                    () => state.CompleteWithClose(),
                    _externalAppService,
                    ("Thank you!", $"Order #{orderId} confirmed, follow the steps below")
                    ),
                () => new WebBrowserPage2(_platformInfo));
        }

        #endregion

        /// <summary>
        /// Resets the saved params, so a later ThankYou without new params closes at once.
        /// </summary>
        protected override void ClearThankYouParams(MainStoryboardTemplate2.ClearThankYouParamsState state)
        {
            _thankYouParams = null;
            state.CompleteWithNext();
        }

        /// <summary>
        /// Sets MainPage directly, so the review page is not cached and not built through View. Its
        /// three callbacks lead to not now, good stars or bad stars.
        /// </summary>
        protected override void NotificationReviewPage(MainStoryboardTemplate2.NotificationReviewPageState state, string reviewText)
        {
            _eventTracker.TrackEvent("RateUsAppeared");
            MainPage = new ReviewPage(
                new ReviewFeatureController(_cfg, _eventTracker),
                state.CompleteWithNotNow,
                state.CompleteWithStarsGood,
                state.CompleteWithStarsBad
                );
        }

        /// <summary>
        /// The notification path and the regular path open the store the same way.
        /// </summary>
        protected override void NotificationOpenStoreForReview(MainStoryboardTemplate2.OpenStoreForReviewState state)
        {
            OpenStoreForReview(state);
        }

        /// <summary>
        /// Completes the step before opening the store, so the flow advances even if opening fails.
        /// Failures are only logged. iOS opens the App Store review link, Android and Google Play
        /// use a market URI, Amazon uses its own scheme, and any other platform opens nothing.
        /// </summary>
        protected override void OpenStoreForReview(MainStoryboardTemplate2.OpenStoreForReviewState state)
        {
            state.CompleteWithNext();
            try
            {
                switch (MisalioDevice.RuntimePlatform)
                {
                    case MisalioDevice.PlatformId.iOS:
                        _externalAppService.OpenBrowser($"https://apps.apple.com/us/app/xxx/id{Cfg.AppleId}?action=write-review");
                        break;
                    case MisalioDevice.PlatformId.MauiAndroid:
                    case MisalioDevice.PlatformId.GooglePlay:
                        _externalAppService.OpenBrowser($"market://details?id={Cfg.GooglePackageId}");
                        break;
                    case MisalioDevice.PlatformId.Amazon:
                        _externalAppService.OpenBrowser($"amzn://apps/android?p={Cfg.GooglePackageId}");
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Picks the next step from the push payload's action key. A missing key leaves action
        /// null, which, like any unknown value, goes to the default completion.
        /// </summary>
        protected override void ParseNotification(MainStoryboardTemplate2.ParseNotificationState state, IDictionary<string, string> data)
        {
            _ = data.TryGetValue("push_notification_action", out var action);

            switch (action)
            {
                default:
                    state.CompleteWithDefault();
                    break;
                case "open_review":
                    // A missing review_text key passes null as the review text.
                    _ = data.TryGetValue("review_text", out var reviewText);
                    state.CompleteWithReview(reviewText);
                    break;
                case "apply_promo":
                    _ = data.TryGetValue("promo_code", out var promoCode);
                    _ = data.TryGetValue("promo_title", out var promoTitle);
                    _ = data.TryGetValue("promo_body", out var promoBody);
                    // The promo code is stored in Cfg for later use, while only the title and body
                    // travel with the state.
                    _cfg.SharedBonusCode = promoCode;
                    state.CompleteWithPromoCode(new NotificationParams(promoTitle, promoBody));
                    break;
                case "open_url":
                    // The URL is opened only when present and parseable as a relative or absolute
                    // URI. The step completes with default either way.
                    if (data.TryGetValue("url", out var url) && Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var uri))
                    {
                        _externalAppService.OpenBrowser(url);
                    }
                    state.CompleteWithDefault();
                    break;
            }
        }

        #endregion

    }
}
