/*
 * Drives the cart page. Rows are built from the cart's items and their book descriptions, then
 * each row's price and the cart total are fetched from the book info service. When a row's
 * condition or edition picker changes, the row writes the new item into the cart and asks again
 * for its price and the total; removal drops the row from both the cart and the list. Lookups can
 * finish out of order, so each result is shown only if it still answers the latest request.
 */
using System.Collections.ObjectModel;
using Misalio.Core.Models;
using Misalio.Core.Services;
using Misalio.Model;
using Services;
using Utils;

namespace Misalio.Pages2;

/// <summary>A book of the cart: what the service pays for it, and its condition and edition to choose.</summary>
class CartItemViewModel : NotifyPropertyChanged
{
    readonly CartPage2ViewModel _owner;
    CartItem2 _item;
    string _price = "";

    public CartItemViewModel(CartPage2ViewModel owner, CartItem2 item, BookDescription description)
    {
        _owner = owner;
        _item = item;
        Title = description.Title;
        ISBN = $"ISBN: {item.ISBN13}";
    }

    public string Title { get; }
    public string ISBN { get; }
    public string Price { get => _price; set => Setter(ref _price, value); }
    public string ISBN13 => _item.ISBN13;
    public CartItem2 Item => _item;

    public int ConditionIndex
    {
        get => (int)_item.Condition;
        // The picker index maps straight to the enum member, so the picker entries must follow the
        // enum order.
        set => Change(new CartItem2(_item.ISBN13, _item.Quantity, (ConditionTypes)value, _item.Edition, _item.FirstInCart));
    }

    public int EditionIndex
    {
        get => (int)_item.Edition;
        set => Change(new CartItem2(_item.ISBN13, _item.Quantity, _item.Condition, (EditionTypes)value, _item.FirstInCart));
    }

    public Action Remove => () => _owner.Remove(this);

    void Change(CartItem2 item)
    {
        // An unchanged condition and edition does nothing, and a negative index, as a picker gives
        // with no selection, is ignored; && binds before ||.
        if (item.Condition == _item.Condition && item.Edition == _item.Edition || (int)item.Condition < 0 || (int)item.Edition < 0)
            return;
        _item = item;
        _owner.Changed(this);
    }
}

class CartPage2ViewModel : DefaultBaseViewModel
{
    readonly TrackerComponent _tracker;
    readonly ICart _cart;
    readonly IBookInfoService _bookInfoService;
    readonly IAlertService _alertService;
    readonly Action _openCheckout;
    string _total = "";
    int _totalRequests;
    bool _deinit;

    public ObservableCollection<CartItemViewModel> Items { get; } = new();

    /// <summary>
    /// IsEmpty is raised together with Total, so a new total also refreshes the empty state, as
    /// after Remove.
    /// </summary>
    public string Total { get => _total; private set => Setter(ref _total, value, nameof(Total), nameof(IsEmpty)); }

    public bool IsEmpty => Items.Count == 0;

    public Action OpenConditionInfo { get; }
    public Action Checkout => OnCheckout;
    public Action OpenSearch { get; }
    public Action OpenCamera { get; }
    public Action OpenProfile { get; }

    public CartPage2ViewModel(TrackerComponent tracker, ICart cart, IBookInfoService bookInfoService, IAlertService alertService,
        Action openConditionInfo, Action openCheckout, Action openSearch, Action openCamera, Action openProfile)
    {
        _tracker = tracker;
        _cart = cart;
        _bookInfoService = bookInfoService;
        _alertService = alertService;
        _openCheckout = openCheckout;
        OpenConditionInfo = openConditionInfo;
        OpenSearch = openSearch;
        OpenCamera = openCamera;
        OpenProfile = openProfile;
        // Loading is started from the constructor and is not awaited.
        Tasks.AsyncVoid(LoadAsync);
    }

    async Task LoadAsync()
    {
        Loading = true;
        try
        {
            foreach (var item in _cart.Items.ToList())
            {
                // Each row is added before its price is fetched, so rows appear one at a time,
                // each with an empty price at first.
                var row = new CartItemViewModel(this, item, await _bookInfoService.GetBookDescriptionAsync(item.ISBN13, item.FirstInCart));
                Items.Add(row);
                await UpdatePrice(row);
            }
            await UpdateTotal();
        }
        finally
        {
            Loading = false;
        }
    }

    async Task UpdatePrice(CartItemViewModel row)
    {
        var item = row.Item;
        var (price, error) = await CartUtils.GetPriceAsync2(item, _bookInfoService);
        // This is a reference check: if a picker replaced the row's item while the price was
        // loading, this stale result is dropped, and the newer call writes instead.
        if (item == row.Item)
            row.Price = error ?? $"${price:0.00}";
    }

    async Task UpdateTotal()
    {
        // Example: two quick changes start requests 1 and 2; if request 1 finishes last, it sees
        // _totalRequests at 2 and leaves the total alone.
        var request = ++_totalRequests;
        var total = await _cart.GetTotalOffer(_bookInfoService);
        if (request == _totalRequests)
            Total = $"Total: ${total:0.00}";
    }

    internal async void Changed(CartItemViewModel row)
    {
        if (_deinit)
            return;
        // The cart is updated first because the total is computed from the cart, not from the
        // rows.
        _cart.Replace(row.Item);
        await UpdatePrice(row);
        await UpdateTotal();
    }

    internal async void Remove(CartItemViewModel row)
    {
        _tracker.TrackEvent("RemoveFromCart");
        _cart.Remove(row.ISBN13);
        // The book leaves the cart before the total is recomputed, so the new total no longer
        // counts it.
        Items.Remove(row);
        await UpdateTotal();
    }

    async void OnCheckout()
    {
        // An empty cart gets an alert instead of opening checkout.
        if (_cart.Items.Count == 0)
        {
            await _alertService.DisplayAlert("Cart", "Your cart is empty", "OK");
            return;
        }
        _tracker.TrackEvent("CheckoutPressed");
        WithCheckInternet(_openCheckout)();
    }

    /// <summary>The page is left: changes from its pickers are no longer kept.</summary>
    public void Deinit()
    {
        _deinit = true;
    }
}
