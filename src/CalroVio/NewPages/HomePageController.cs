/*
 * Drives the home scanning page: it builds HomePageWidget with itself as listener and turns scans,
 * typed ISBNs and menu taps into cart changes or a result on HomePageState. RunAsync must run
 * first, since it sets _state, fills the cart summary, starts the camera-permission loop and holds
 * the screen-on handle until the state yields. Scanned and typed ISBNs both go through AddIsbn,
 * which checks the cart and looks up the book and its price. It then either adds the item at once
 * or opens the confirm dialog and parks the item in _currentCartItem for OnBookConfirmed.
 * _lastScannedIsbn and _lastScannedTime drop repeat scans of one ISBN within 10 seconds.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Misalio;
using Misalio.Core;
using Misalio.Core.Models;
using Misalio.Core.Services;
using Misalio.Model;
using static Misalio.Storyboards.MainStoryboardTemplate2;
using Services;
using Utils;
using Widgets.Camera;
using Widgets.Core;

namespace CalroVio.NewPages;

internal class HomePageController : IHomePageListener
{
    readonly HomePageWidget _page;
    readonly ICart _cart;
    readonly IBookInfoService _bookInfoService;
    readonly MisalioServicesContainer _servicesContainer;
    readonly TrackerComponent _tracker;

    /// <summary>
    /// Null until RunAsync assigns it; the OpenProfile, OpenInfo and OpenCart handlers dereference
    /// it.
    /// </summary>
    HomePageState _state = null!;
    /// <summary>
    /// Defaults to DateTime.MinValue, so the first scan always finds the 10-second window expired.
    /// </summary>
    DateTime _lastScannedTime;
    ISBN? _lastScannedIsbn;
    CartItem2? _currentCartItem;

    public AWidget Page => _page;

    public HomePageController(MisalioServicesContainer servicesContainer, TrackerComponent tracker)
    {
        _servicesContainer = servicesContainer;
        _tracker = tracker;
        _cart = servicesContainer.Cart;
        _bookInfoService = servicesContainer.BookInfo;
        _page = new HomePageWidget(servicesContainer)
        {
            AutoAdding = servicesContainer.Config.Camera_AutoAddToCart,
            Listener = this,
        };
    }

    CancellationTokenSource? _cts = null;

    internal async Task RunAsync(HomePageState state)
    {
        _state = state;

        // The token from this source is the one the permission loop checks to stop.
        var cts = Tasks.NewCts(ref _cts);
        try
        {
            UpdateCartInfo(animated: false);

            this.Subscribe(_servicesContainer.CameraPermission, cts.Token);
            // The handle is disposed when RunAsync leaves, whether it returns or throws.
            using var _ = _servicesContainer.ScreenOn.UsingKeepScreenOn();

            await state.GetResult();
        }
        finally
        {
            Tasks.DeleteCts(ref cts);
        }
    }

    /// <summary>
    /// Polls until permission is granted. Each pass reads the current state once, shows the
    /// no-permission overlay while it is not granted, asks for permission and retries a second
    /// later; cancellation is checked after each await.
    /// </summary>
    public async void Subscribe(
        ICameraPermissionService cameraPermissionService,
        CancellationToken token)
    {
        while (true)
        {
            var state = await cameraPermissionService.ObservePermissionState().FirstAsync().ToTask();

            if (token.IsCancellationRequested)
            {
                return;
            }

            _page.NoCameraPermissions = state != PermissionState.Granted;

            if (state == PermissionState.Granted)
            {
                return;
            }

            cameraPermissionService.RequestPermissionIfNeed();

            await Task.Delay(1000);

            if (token.IsCancellationRequested)
            {
                return;
            }
        }
    }

    void IHomePageListener.OnAutoAddToCartChanged(bool value)
    {
        _servicesContainer.Config.Camera_AutoAddToCart = value;
        _tracker.TrackEvent("AutoAddToCart", "enabled", value);
    }

    void IHomePageListener.OnTorchChanged(bool value)
    {
        _tracker.TrackEvent("FlashPressed", "activate", value);
    }

    void IHomePageListener.OpenSettings()
    {
        _servicesContainer.SystemActions.OpenSystemSettingsApp();
    }

    void IHomePageListener.OnBookConfirmed(ISBN isbn)
    {
        // Adds only when the pending item matches the confirmed ISBN and is not yet in the cart;
        // the pending item is cleared either way, so a second confirm does nothing.
        if (_currentCartItem != null 
            && _currentCartItem.ISBN13 == isbn.Value
            && !_cart.Contains(_currentCartItem.ISBN13))
        {
            _tracker.TrackEvent("AddToCartFromQRReader");
            _cart.Add(_currentCartItem);
            UpdateCartInfo(animated: true);
        }

        _currentCartItem = null;
    }

    void IHomePageListener.OnBookConfirmationCancelled()
    {
        _tracker.TrackEvent("AddToCartFromQRReaderClosed");
    }

    private async void UpdateCartInfo(bool animated)
    {
        // The count is taken before the await while the price arrives later; both reach the page
        // together.
        var count = CartUtils.GetTotalQuantity(_cart);
        var price = await _cart.GetTotalOffer(_bookInfoService);
       
        _page.UpdateCartInfo(count, price, animated);
    }

    void IHomePageListener.OnBarcodeScanned(FrameResult frameResult)
    {
        if (_page == null)
        {
            return;
        }

        if (_page.ConfirmBookDialog != null)
        {
            return;
        }

        // Scans are ignored while a lookup runs, while the offline overlay shows or while a
        // confirm dialog is open.
        if (_page.Loading || _page.NoInternet || _page.ConfirmBookDialog != null)
        {
            return;
        }

        // Example: the same ISBN seen 4 s after the last accepted scan is dropped; seen 11 s
        // after, the memory is cleared and it is processed again.
        if (_lastScannedTime.AddSeconds(10) < DateTime.Now)
        {
            _lastScannedIsbn = null;
        }

        // Only the first parseable ISBN in a frame counts. If it equals the last one, the whole
        // frame is dropped, even when later entries differ.
        foreach (var text in frameResult.GetIsbnList())
        {
            if (ISBN.TryParse(text, out var isbn))
            {
                if (_lastScannedIsbn == isbn)
                {
                    return;
                }
                _servicesContainer.Vibrate.CompleteSuccess();
                _servicesContainer.Sound.PlaySound("complete3.wav");

                _lastScannedIsbn = isbn;
                _lastScannedTime = DateTime.Now;

                AddIsbn(isbn);

                return;
            }
        }
    }

    void IHomePageListener.OnSearch(string str)
    {
        if (ISBN.TryParse(str, out var isbn))
        {
            AddIsbn(isbn);
            return;
        }

        // Example: "12345" gets the length message, while a 13-character string that fails parsing
        // is echoed with "Wrong ISBN".
        if (str.Length == 10 || str.Length == 13)
        {
            _page.ShowToast(str, null, "Wrong ISBN");
            return;
        }

        _page.ShowToast(null, null, "Should be 10 or 13 digits");
    }

    void IHomePageListener.OnTextChanged(string str)
    {
        if (ISBN.TryParse(str, out var isbn))
        {
            AddIsbn(isbn);
        }
        else
        {
            // Unlike OnSearch, an invalid 10-character entry gets no toast here.
            if (str.Length == 13)
            {
                _page.ShowToast(str, null, "Wrong ISBN");
            }
        }
    }

    void IHomePageListener.OpenProfile()
    {
        _state.CompleteWithOpenProfile();
    }

    void IHomePageListener.OpenInfo()
    {
        _state.CompleteWithOpenInfo();
    }

    void IHomePageListener.OpenCart()
    {
        _state.CompleteWithOpenCart();
    }

    public void Toast(ISBN isbn, string? message, string? error)
    {
        _page.ShowToast(isbn.Value, message, error);
    }

    /// <summary>
    /// Every exit except the offline case and the auto-add duplicate shows a toast, and Loading is
    /// cleared in finally on all paths, errors included.
    /// </summary>
    private async void AddIsbn(ISBN isbn)
    {
        if (_cart.Contains(isbn.Value))
        {
            Toast(isbn, message: null, error: "Already added");
            return;
        }

        try
        {
            _page.Loading = true;

            var desc = await _bookInfoService.SearchAsync(isbn.Value, firstBook: _cart.Items.Count == 0);
            if (desc.ErrorOrNull.IsNoInternetConnection())
            {
                _page.NoInternet = true;
                return;
            }

            if (desc.ErrorOrNull != null)
            {
                Toast(isbn, message: null, desc.ErrorOrNull);
                return;
            }
            
            // Checked again with the looked-up ISBN13, which can differ from the entered value,
            // and because the cart may have changed during the await.
            if (_cart.Contains(desc.ISBN13))
            {
                Toast(isbn, message: null, error: "Already added");
                return;
            }

            var item = new CartItem2(desc.ISBN13, quantity: 1, ConditionTypes.Good, EditionTypes.Paperback, isFirstBook: _cart.Items.Count == 0);
            var (price, priceError) = await CartUtils.GetPriceAsync2(item, _bookInfoService);

            if (priceError != null)
            {
                Toast(isbn, message: null, priceError);
                return;
            }

            _tracker.TrackEvent("Scaned", "ISBN", isbn, "price", price);
            // Prices below one cent mean the book is not accepted.
            if (price < 0.01d)
            {
                Toast(isbn, message: null, error: "Sorry, not currently buying");
                return;
            }

            if (_page.AutoAdding)
            {
                // Если открыт диалог подтверждения покупки, то закрыть его
                _page.ConfirmBookDialog = null;

                // Если книга уже была добавлена, то не добавлять повторно
                if (_cart.Contains(item.ISBN13))
                {
                    return;
                }

                _cart.Add(item);
                _page.Loading = false;

                UpdateCartInfo(animated: true);

                _tracker.TrackEvent("AddToCartFromQRReader");

                _page.ShowBookAddedDialog(new BookViewModel(desc.ImageUrl, desc.Title, desc.ISBN13, desc.ISBN10, price));
            }
            else
            {
                _tracker.TrackEvent("AddToCartFromQRReaderOpened");

                _page.ConfirmBookDialog = new BookViewModel(desc.ImageUrl, desc.Title, desc.ISBN13, desc.ISBN10, price);

                _currentCartItem = item;
                // Clearing the memory lets the same book be scanned again right after the dialog
                // closes.
                _lastScannedIsbn = null;
            }
        }
        catch (Exception e)
        {
            CalroVioLoggerBuilder.Shared.Error(e);
        }
        finally
        {
            _page.Loading = false;
        }
    }

    /// <summary>
    /// Returns true at once while the exit prompt runs asynchronously; Quit is called only when the
    /// user answers Yes.
    /// </summary>
    internal bool HardwareClose()
    {
        QuitYesNo();
        return true;
    }

    private async void QuitYesNo()
    {
        try
        {
            bool result = await _servicesContainer.Alert.DisplayAlert("", "Do you want to exit?", accept: "Yes", cancel: "No");
            if (result)
            {
                _servicesContainer.SystemActions.Quit();
            }
        }
        catch (Exception e)
        {
            CalroVioLoggerBuilder.Shared.Error(e);
        }
    }
}
