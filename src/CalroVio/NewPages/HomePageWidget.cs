/*
 * Builds the home page UI and exposes its state as plain properties the controller sets, while
 * every user action is passed on to Listener and ignored when Listener is null. A central area
 * below the top menu holds the camera visor, permission overlay, ISBN input with 978 and X
 * shortcut keys, the auto-add checkbox, the confirm dialog, the added panel and the toast. The top
 * and bottom menus and the loading and offline overlays sit alongside it. Loading, NoInternet,
 * NoCameraPermissions and ConfirmBookDialog map straight onto child visibility, and size changes
 * choose between the bottom menu and the shortcut keys. Toasts and the added panel hide themselves
 * after 2.5 seconds.
 */
using Misalio;
using Services;
using static Misalio.Storyboards.MainStoryboardTemplate2;
using System;
using System.Threading;
using Utils;
using Widgets.Camera;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class HomePageWidget : OverflowWidget
{
    readonly TopMenuWidget _topMenu;
    readonly BottomMenuWidget _bottomMenu;
    readonly HorizontalGridWidget _keyboardPanel;
    readonly AddedPanelWidget _addedPanel;
    readonly BookDialogWidget _bookDialog;
    readonly ToastWidget _toast;
    readonly CheckboxWidget _autoAdding;
    readonly NoInternetWidget _noInternet;
    readonly NoCameraPermissionWidget _noPermissions;
    readonly CameraVisorWidget _camera;
    readonly LoadingWidget _loading;
    readonly IsbnInputWidget _input;
    readonly IPlatformInfo _platformInfo;

    CancellationTokenSource? _toastCts = null;
    CancellationTokenSource? _bookAddedCts = null;

    public IHomePageListener? Listener;

    public HomePageWidget(MisalioServicesContainer servicesContainer)
    {
        _platformInfo = servicesContainer.PlatformInfo;
        var imageRepository = servicesContainer.ImageRepository;

        _camera = new CameraVisorWidget(imageRepository, _platformInfo);
        // Every frame from the visor, null included, goes straight to Listener.OnBarcodeScanned.
        _camera.FrameValue.Add(OnBarcodeScanned);

        var key978Widget = new ButtonWidget
        {
            Text = "978",
            Font = imageRepository.OpenSans600,
            FontSize = 16,
            BorderFillColor = (255, 255, 255),
            BorderRadius = 6,
        };
        key978Widget.Command.Add(Key978Pressed);

        var keyXWidget = new ButtonWidget
        {
            Text = "X",
            Font = imageRepository.OpenSans600,
            FontSize = 16,
            BorderFillColor = (255, 255, 255),
            BorderRadius = 6,
        };
        keyXWidget.Command.Add(KeyXPressed);

        _keyboardPanel = new HorizontalGridWidget
        {
            Spacing = 8,
            LayoutParams = new LayoutParams()
                .WithBottom(16)
                .WithHeight(46)
                .WithLeft(15)
                .WithRight(15),
            Widgets = (key978Widget, keyXWidget),
        };

        // Text changes and search submissions are handed to the listener as they happen.
        _input = new IsbnInputWidget(imageRepository, (it) => Listener?.OnTextChanged(it), (it) => Listener?.OnSearch(it))
        {
            LayoutParams = new LayoutParams()
                .WithLeft(15)
                .WithRight(15)
                .WithTop(22)
                .WithHeight(40),
        };

        _addedPanel = new AddedPanelWidget(imageRepository)
        {
            Visible = false,
        };
        _bookDialog = new BookDialogWidget(imageRepository, OnBookConfirmed, OnBookConfirmationCancelled)
        {
            Visible = false,
        };
        _toast = new ToastWidget(imageRepository)
        {
            Visible = false,
        };
        _autoAdding = new CheckboxWidget(imageRepository, "Auto add to cart", OnAutoAddToCartChanged);
        // The checkbox sits 94 from the bottom, clear of the key panel, which ends 62 up (a 16
        // offset plus a 46 height).
        _autoAdding.LayoutParams = _autoAdding.LayoutParams.WithBottom(94);
        _noPermissions = new(imageRepository, OpenSettings);

        // A tap anywhere in this area drops input focus. Its top edge is the menu content height
        // plus the top safe inset minus 6, so it tucks 6 units under the top menu; its bottom
        // offset is the bottom inset minus 6.
        var centralWidget = new OverflowWidget
        {
            Gestures =
            {
                new SimpleClickGesture(() => _input.Focused = false),
            },
            Widgets = new AWidget[]
            {
                _camera, 
                _noPermissions,
                _input, 
                _keyboardPanel, 
                _autoAdding,
                _bookDialog,
                _addedPanel,
                _toast,
            },
            LayoutParams = new LayoutParams()
                .WithTop(TopMenuWidget.ContentHeight + _platformInfo.SafeAreaInsetsTop - 6)
                .WithBottom(_platformInfo.SafeAreaInsetsBottom - 6),
        };

        _topMenu = new TopMenuWidget(imageRepository, _platformInfo, "Scan ISBN", OnTorchChanged, OpenCart);
        _bottomMenu = new BottomMenuWidget(imageRepository, _platformInfo, null, OpenCart, OpenProfile);
        _loading = new LoadingWidget();
        _noInternet = new NoInternetWidget(imageRepository);

        Widgets = (centralWidget, _topMenu, _bottomMenu, _loading, _noInternet);

        SizeValue.Subscribe(OnSizeChanged);
    }

    private void OnSizeChanged(Vector2 size)
    {
        // Zero sizes are skipped. Example: with a screen height of 800, maxHeight is 680; a page
        // 800 high shows the bottom menu and hides the keys, while one 500 high does the reverse.
        if (size.X == 0 || size.Y == 0)
        {
            return;
        }
        double maxHeight = _platformInfo.ScreenHeight * 0.85;

        if (size.Y > maxHeight)
        {
            _bottomMenu.Visible = true;
            _keyboardPanel.Visible = false;
        }
        else
        {
            _bottomMenu.Visible = false;
            _keyboardPanel.Visible = true;
        }
    }

    private void KeyXPressed()
    {
        _input.EnterText("X");
    }

    private void Key978Pressed()
    {
        _input.EnterText("978");
    }

    private void OnTorchChanged()
    {
        // Flips the torch first, so the listener gets the new value.
        _camera.Torch = !_camera.Torch;
        Listener?.OnTorchChanged(_camera.Torch);
    }

    private void OpenSettings()
    {
        Listener?.OpenSettings();
    }

    private void OnAutoAddToCartChanged(bool v) 
    {
        Listener?.OnAutoAddToCartChanged(v);
    }

    private void OnBarcodeScanned(FrameResult? result)
    {
        Listener?.OnBarcodeScanned(result);
    }

    void OnBookConfirmed(ISBN isbn)
    {
        Listener?.OnBookConfirmed(isbn);
    }

    void OnBookConfirmationCancelled()
    {
        Listener?.OnBookConfirmationCancelled();
    }

    void OpenProfile()
    {
        Listener?.OpenProfile();
    }

    void OpenCart()
    {
        Listener?.OpenCart();
    }

    public string? ISBN 
    { 
        get => _input.Text;
        set => _input.Text = value;
    }

    public void UpdateCartInfo(int count, double price, bool animated)
    {
        _topMenu.UpdateCart(count, price, animated);
        // The bottom menu receives only the item count; the price goes to the top menu alone.
        _bottomMenu.CartInfo = count;
    }

    public bool AutoAdding 
    { 
        get => _autoAdding.Checked; 
        set => _autoAdding.Checked = value;
    }

    public bool Loading
    {
        get => _loading.Visible;
        set => _loading.Visible = value;
    }

    public bool NoInternet
    {
        get => _noInternet.Visible;
        set => _noInternet.Visible = value;
    }

    public bool NoCameraPermissions
    {
        get => _noPermissions.Visible;
        set => _noPermissions.Visible = value;
    }

    public async void ShowBookAddedDialog(BookViewModel value)
    {
        // After 2.5 s the panel hides only if this call's token has not been cancelled, which lets
        // a newer call keep it visible.
        var token = Tasks.NewCts(ref _bookAddedCts).Token;

        _addedPanel.Info = value;
        _addedPanel.Visible = true;

        await Task.Delay(2500);

        if(!token.IsCancellationRequested)
        {
            _addedPanel.Visible = false;
        }
    }

    public BookViewModel? ConfirmBookDialog 
    {
        get => _bookDialog.Info;
        set 
        {
            _bookDialog.Info = value;
            // Null hides the dialog and any model shows it; the controller reads this back to
            // block scans while a book awaits confirmation.
            _bookDialog.Visible = value != null;
        }
    }

    public async void ShowToast(string? title, string? message, string? error)
    {
        // Same pattern as the added panel but with its own source, so a toast and the panel time
        // out independently.
        var token = Tasks.NewCts(ref _toastCts).Token;

        _toast.Set(title, message, error);
        _toast.Visible = true;

        await Task.Delay(2500);

        if (!token.IsCancellationRequested)
        {
            _toast.Visible = false;
        }
    }
}
