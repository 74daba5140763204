/*
 * Shows the shipping details from the checkout parameters at once, then fetches them again from
 * the service. The fresh payload is put back into the shared CheckoutParams, so the later steps
 * see it too. A failed refresh keeps the details already shown and sets NoInternet only for a
 * connection error. Next proceeds only when street, city and ZIP are filled in.
 */
using Services;
using Utils;

namespace Misalio.Pages2.Checkout;

/// <summary>Step 2: where the books are shipped from, as the service has the user's details.</summary>
class CheckoutStep2ViewModel : DefaultBaseViewModel
{
    readonly IAlertService _alertService;
    readonly CheckoutParams _checkoutParams;
    readonly Action _next;
    UserData _user;

    public Action Back { get; }
    public Action Next => OnNext;

    public string Name => $"{_user.firstName} {_user.lastName}";
    /// <summary>
    /// Blank lines are left out; for example, "1 Main St" with an empty second line gives "1 Main
    /// St" without a trailing comma.
    /// </summary>
    public string Address => string.Join(", ", new[] { _user.address1, _user.address2 }.Where(it => !it.IsEmpty()));
    public string City => $"{_user.city}, {_user.state} {_user.zip}";
    public string Phone => _user.phone ?? "";
    public string Email => _user.email ?? "";

    public CheckoutStep2ViewModel(IAlertService alertService, TrackerComponent tracker, CheckoutParams checkoutParams, Action back, Action next)
    {
        _alertService = alertService;
        _checkoutParams = checkoutParams;
        _next = next;
        _user = checkoutParams.Payload.data;
        Back = back;
        tracker.TrackEvent("CheckoutStep2Opened");
        Tasks.AsyncVoid(RefreshAsync);
    }

    async Task RefreshAsync()
    {
        Loading = true;
        try
        {
            _checkoutParams.Payload = await MisalioApi.ValidateUser(_checkoutParams.Session);
            _user = _checkoutParams.Payload.data;
            RaiseChanged(nameof(Name), nameof(Address), nameof(City), nameof(Phone), nameof(Email));
        }
        catch (Exception ex)
        {
            NoInternet = ex.IsNoInternetConnection();
        }
        finally
        {
            Loading = false;
        }
    }

    async void OnNext()
    {
        // State and phone are not required here; the user's details are only read, never edited,
        // by this view model.
        if (_user.address1.IsEmpty() || _user.city.IsEmpty() || _user.zip.IsEmpty())
        {
            await _alertService.DisplayAlert("Shipping details", "The shipping address is incomplete", "OK");
            return;
        }
        _next();
    }
}
