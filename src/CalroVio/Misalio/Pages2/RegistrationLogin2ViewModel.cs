/*
 * Drives the registration page. It validates the email and password pairs, registers and then logs
 * in through MisalioApi, and passes the new session to the registrationComplete callback. Loading
 * blocks double submission. Errors are logged and tracked, and offline failures raise NoInternet
 * instead of an alert. The cart total loads in the background for display.
 */
using System.Reactive.Linq;
using Misalio.Core;
using Misalio.Core.Services;
using Misalio.Model;
using Microsoft.Maui.Controls;
using Services;
using Utils;

namespace Misalio.Pages2;

class RegistrationLogin2ViewModel : DefaultBaseViewModel
{
    public Action CloseCommand { get; }
    public bool ShowLastStepEarn { get; }

    public Action LoginCommand { get; }
    public Action RegisterCommand { get => OnRegister; }
    public double TotalPrice { get; private set; }
    public string? EmailEntry { get; set; } = default!;
    public string? RepeatEmailEntry { get; set; } = default!;
    public string? PasswordEntry { get; set; } = default!;
    public string? RepeatPasswordEntry { get; set; } = default!;

    private readonly IAlertService _alertService;
    private readonly Cfg _cfg;
    private readonly TrackerComponent _tracker;
    private readonly Action<Session> _registrationComplete;

    public RegistrationLogin2ViewModel(IAlertService alertService, ICart cart, Cfg cfg,  IBookInfoService bookInfoService, TrackerComponent tracker, Action close, Action login, Action<Session> registrationComplete, bool showLastStepEarn)
    {
        _alertService = alertService;
        _cfg = cfg;
        _tracker = tracker;
        _registrationComplete = registrationComplete;
        ShowLastStepEarn = showLastStepEarn;

        LoginCommand = login.MakeTracking(_tracker, "SignInFromRegisterPressed");
        CloseCommand = close;

        // TotalPrice has a private setter with no notification, so RaiseChanged is called by hand
        // once the async total arrives.
        Utils.Tasks.AsyncVoid(async () => { 
            TotalPrice = await CartUtils.GetTotalOffer(cart, bookInfoService);
            RaiseChanged(nameof(TotalPrice));
        });
    }

    async void OnRegister()
    {

        // A tap while an earlier attempt is still running is ignored.
        if (Loading)
        {
            return;
        }

        try
        {
            Loading = true;

            var email = EmailEntry;
            var repeat = RepeatEmailEntry;
            var password = PasswordEntry;
            var repeatPassword = RepeatPasswordEntry;

            // Checks run in order and the first failure throws, so its message is what the alert
            // shows. For example, a valid email with a mismatched repeat reports the email
            // mismatch even if the passwords also differ.
            if (!email!.IsEmail())
                throw new Exception("Email is incorrect");

            if (email != repeat)
                throw new Exception("The two email addresses must match");

            if (password!.IsEmpty())
                throw new Exception("Password is required");

            if (password != repeatPassword)
                throw new Exception("Passwords must match");

            // A separate login follows registration because the session's userId and token come
            // from Login's result.
            await MisalioApi.Register(email, password, _cfg.MarketRef);

            var res = await MisalioApi.Login(email, password);
            CalroVioLoggerBuilder.Shared.Info(res.userId);
            _tracker.TrackEvent("Registered", "success", true);
            _cfg.email = email;

            _registrationComplete.TryInvoke(new Session(res.userId, res.token));

        }
        catch (Exception ex)
        {
            CalroVioLoggerBuilder.Shared.Error(ex);

            _tracker.TrackEvent("Registered", "success", false);

            // Offline errors show the NoInternet overlay instead of an alert, and finally still
            // clears Loading after this return.
            if (ex.IsNoInternetConnection())
            {
                NoInternet = true;
                return;
            }

            await _alertService.DisplayAlert("Registration", ex.Message, "OK");

        }
        finally
        {
            Loading = false;
        }
    }
}
