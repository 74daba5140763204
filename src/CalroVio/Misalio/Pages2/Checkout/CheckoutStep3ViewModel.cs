/*
 * Runs the final checkout screen. On load it prices the cart, then checks the shared promo code
 * with the service and adds any bonus to the total. Submit runs its checks in order: the terms,
 * the service's minimum order total, then a PayPal account when PayPal is chosen. Each failed
 * check is thrown and shown as an alert by the same catch. A successful order clears the promo
 * code and the cart and hands the session, the total with bonus and the order id to OpenThankYou.
 * The payment method is kept in Cfg, so the last choice is preselected next time.
 */
using Misalio.Core.Services;
using Misalio.Model;
using Services;
using Utils;

namespace Misalio.Pages2.Checkout;

/// <summary>Step 3: the order's total with the shared promo code, how to be paid, the terms, and the submit.</summary>
class CheckoutStep3ViewModel : DefaultBaseViewModel
{
    readonly ICart _cart;
    readonly Cfg _cfg;
    readonly IBookInfoService _bookInfoService;
    readonly IAlertService _alertService;
    readonly TrackerComponent _tracker;
    readonly Session _session;
    readonly string _paypalEmail;
    double _subtotal;
    /// <summary>
    /// This stays 0, and _bonusId stays null, unless the promo check answers ok; the bonus id is
    /// then sent with the order.
    /// </summary>
    double _bonus;
    string? _bonusId;
    string _promoText = "";
    bool _agreeTerms;

    public Action? Close { get; set; }
    public Action<Session, double, string>? OpenThankYou { get; set; }

    public Action OpenOrderDetails { get; }
    public Action OpenTerms { get; }
    public Action ChangePaypal { get; }
    public Action Submit => OnSubmit;

    public string ItemsCount => $"{_cart.GetTotalQuantity()} books";
    public string Subtotal => $"${_subtotal:0.00}";
    public string PromoText { get => _promoText; private set => Setter(ref _promoText, value); }
    /// <summary>
    /// Example: a subtotal of 20.00 and a bonus of 5.00 show "Total: $25.00".
    /// </summary>
    public string Total => $"Total: ${_subtotal + _bonus:0.00}";
    public string PaypalEmail => _paypalEmail.IsEmpty() ? "Set your PayPal account" : $"PayPal: {_paypalEmail}";

    public bool IsPaypal
    {
        get => _cfg.Checkout_IsPaypalMethod;
        set
        {
            // Stored in Cfg rather than in a field, so the choice outlasts this screen; both
            // properties are raised because IsCheck is the inverse.
            _cfg.Checkout_IsPaypalMethod = value;
            RaiseChanged(nameof(IsPaypal), nameof(IsCheck));
        }
    }

    public bool IsCheck
    {
        get => !IsPaypal;
        set => IsPaypal = !value;
    }

    public bool AgreeTerms { get => _agreeTerms; set => Setter(ref _agreeTerms, value); }

    public CheckoutStep3ViewModel(ICart cart, Cfg cfg, IBookInfoService bookInfoService, IAlertService alertService, TrackerComponent tracker,
        Session session, string paypalEmail, Action openOrderDetails, Action openTerms, Action changePaypal)
    {
        _cart = cart;
        _cfg = cfg;
        _bookInfoService = bookInfoService;
        _alertService = alertService;
        _tracker = tracker;
        _session = session;
        _paypalEmail = paypalEmail;
        OpenOrderDetails = openOrderDetails;
        OpenTerms = openTerms;
        ChangePaypal = changePaypal;
        Tasks.AsyncVoid(LoadAsync);
    }

    async Task LoadAsync()
    {
        Loading = true;
        try
        {
            // Books whose lookup failed count as 0 in the subtotal.
            _subtotal = await _cart.GetTotalOffer(_bookInfoService);
            if (!_cfg.SharedBonusCode.IsEmpty())
            {
                var promo = (await MisalioApi.CheckPromo(new CheckPromoRequest
                {
                    code = _cfg.SharedBonusCode,
                    userId = _session.userId,
                    orderTotal = _subtotal,
                    orderTotalCount = _cart.GetTotalQuantity(),
                })).result;
                // Any other status shows the service's text and leaves no bonus.
                if (promo.status == "ok")
                {
                    _bonusId = promo.payload.bonusId;
                    _bonus = promo.payload.bonusAmount;
                    PromoText = $"Promo {_cfg.SharedBonusCode}: +${_bonus:0.00}";
                }
                else
                {
                    PromoText = promo.text;
                }
            }
            RaiseChanged(nameof(ItemsCount), nameof(Subtotal), nameof(Total));
        }
        catch (Exception ex)
        {
            CalroVioLoggerBuilder.Shared.Error(ex);
            // Raised on failure too, so that whatever subtotal was reached is shown.
            RaiseChanged(nameof(ItemsCount), nameof(Subtotal), nameof(Total));
            NoInternet = ex.IsNoInternetConnection();
            if (!NoInternet)
                await _alertService.DisplayAlert("Checkout", ex.ExtractMessage(), "OK");
        }
        finally
        {
            Loading = false;
        }
    }

    async void OnSubmit()
    {
        // This also blocks a second submit while one is running, since Loading stays true until
        // the finally block.
        if (Loading)
            return;
        try
        {
            Loading = true;
            if (!AgreeTerms)
                throw new Exception("Please accept the terms and conditions");
            // Fetched on every submit and compared with the subtotal alone, so the promo bonus
            // does not count toward the minimum.
            var minTotal = (await MisalioApi.MinTotal()).result.payload.minOrderTotal;
            if (_subtotal < minTotal)
                throw new Exception($"The minimum order total is ${minTotal:0.00}");
            if (IsPaypal && _paypalEmail.IsEmpty())
                throw new Exception("Please set your PayPal account");

            // Each product is sent with level 1 when it is flagged first in the cart and 0
            // otherwise, and with its condition and edition as member names such as "LikeNew" and
            // "Paperback".
            var response = (await MisalioApi.Submit(new SubmitRequest
            {
                userId = _session.userId,
                token = _session.token,
                payType = IsPaypal ? "paypal" : "check",
                paypalEmail = IsPaypal ? _paypalEmail : null,
                bonusId = _bonusId,
                products = _cart.Items.Select(it => new SubmitRequest.Product
                {
                    isbn13 = it.ISBN13,
                    qty = it.Quantity,
                    level = it.FirstInCart ? 1 : 0,
                    condition = it.Condition.ToString(),
                    edition = it.Edition.ToString(),
                }).ToList(),
            })).result;
            // A refused order throws the service's text, which the catch below shows.
            if (response.status != "ok")
                throw new Exception(response.text);

            _tracker.TrackEvent("OrderSubmitted", "total", _subtotal + _bonus);
            // Cleared only after success, so a failed submit keeps the code for another try.
            _cfg.SharedBonusCode = null;
            _cart.Clear();
            OpenThankYou?.Invoke(_session, _subtotal + _bonus, response.payload.orderId);
        }
        catch (Exception ex)
        {
            CalroVioLoggerBuilder.Shared.Error(ex);
            // NoInternet is only ever set to true here; other errors, including the checks above,
            // become an alert.
            if (ex.IsNoInternetConnection())
                NoInternet = true;
            else
                await _alertService.DisplayAlert("Checkout", ex.ExtractMessage(), "OK");
        }
        finally
        {
            Loading = false;
        }
    }
}
