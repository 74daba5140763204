// Stand-in for .NET MAUI: pages, the application and its window. A window shows one page: the page
// appears, and each element of it whose type has a registered handler gets one, whose Android view
// is laid out over the window and attached to it; while the soft keyboard shows, over what it leaves
// when the app asks for WindowSoftInputModeAdjust.Resize. Alerts wait for the host's answer.
using AView = Android.Views.View;

namespace Microsoft.Maui
{
    public interface IActivationState
    {
        IMauiContext Context { get; }
    }
}

namespace Microsoft.Maui.Controls
{
    public class Page : VisualElement
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page));

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }

        public event EventHandler? Appearing;

        public event EventHandler? Disappearing;

        public INavigation Navigation { get; } = new NavigationProxy();

        protected virtual void OnAppearing() { }

        protected virtual void OnDisappearing() { }

        protected virtual bool OnBackButtonPressed() => false;

        /// <summary>The hardware back button: true when the page handled it.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        internal void SendAppearing()
        {
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        internal void SendDisappearing()
        {
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// In this stub no dialog is shown: the alert is added to Alert.Shown, and the task
        /// completes only when the host calls Answer on it. MAUI shows a platform dialog.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => Alert.Show(title, message, accept, cancel);

        public Task DisplayAlert(string title, string message, string cancel) => Alert.Show(title, message, null, cancel);

        /// <summary>An alert with an input: the text typed when accepted, null when cancelled.</summary>
        public async Task<string?> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel")
        {
            var alert = Alert.Create(title, message, accept, cancel, hasInput: true);
            return await alert.Answered ? alert.Text : null;
        }
    }

    public interface INavigation
    {
        Task GoToAsync(string route);
    }

    sealed class NavigationProxy : INavigation
    {
        public Task GoToAsync(string route) => throw new NotSupportedException($"no route {route}");
    }

    /// <summary>An alert on the screen, waiting for one of its buttons.</summary>
    public sealed class Alert
    {
        readonly TaskCompletionSource<bool> _answer = new(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>The alerts on the screen, the newest last.</summary>
        public static List<Alert> Shown { get; } = new();

        public string Title { get; }
        public string Message { get; }
        public string? Accept { get; }
        public string Cancel { get; }
        public bool HasInput { get; }

        /// <summary>What the user typed into the alert's input.</summary>
        public string? Text { get; set; }

        Alert(string title, string message, string? accept, string cancel, bool hasInput)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            HasInput = hasInput;
        }

        internal Task<bool> Answered => _answer.Task;

        internal static Alert Create(string title, string message, string? accept, string cancel, bool hasInput)
        {
            var alert = new Alert(title, message, accept, cancel, hasInput);
            lock (Shown)
                Shown.Add(alert);
            return alert;
        }

        internal static Task<bool> Show(string title, string message, string? accept, string cancel) =>
            Create(title, message, accept, cancel, hasInput: false).Answered;

        /// <summary>The user taps a button: true for the accept button.</summary>
        public void Answer(bool accept)
        {
            lock (Shown)
                Shown.Remove(this);
            _answer.TrySetResult(accept);
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        View? _content;

        public View? Content
        {
            get => _content;
            set => ReplaceLogicalChild(ref _content, value);
        }
    }

    public class Window : Element
    {
        Page? _page;
        readonly List<IElementHandler> _handlers = new();

        public Window(Page? page)
        {
            // In this stub the page is not made a logical child of the window, so the page gets no
            // Parent from it and inherits no binding context from it; in MAUI the window becomes
            // the page's parent.
            _page = page;
        }

        public IMauiContext? MauiContext { get; private set; }

        public event EventHandler? Stopped;
        public event EventHandler? Resumed;
        public event EventHandler? Destroying;

        public Page? Page
        {
            get => _page;
            set
            {
                if (MauiContext != null)
                    Hide();
                _page = value;
                if (MauiContext != null)
                    Show();
            }
        }

        internal void Open(IMauiContext context)
        {
            MauiContext = context;
            AView.SoftKeyboardChanged += LayOut;
            Show();
        }

        void LayOut()
        {
            foreach (var handler in _handlers)
                if (handler.PlatformView is AView view)
                    LayOut(view);
        }

        void LayOut(AView view)
        {
            var metrics = MauiContext!.Context.Resources.DisplayMetrics;
            var resize = Application.Current?.GetValue(PlatformConfiguration.AndroidSpecific.Application.WindowSoftInputModeAdjustProperty)
                is PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize;
            // Every handled view is laid out over the whole window, from the top left corner, in
            // this stub; margins, layout options, size requests and padding play no part, whereas
            // MAUI measures and arranges each view within its parent.
            view.Layout(0, 0, metrics.WidthPixels, metrics.HeightPixels - (resize ? AView.SoftKeyboardHeight : 0));
        }

        void Show()
        {
            if (_page == null)
                return;
            Connect(_page);
            _page.SendAppearing();
        }

        void Hide()
        {
            foreach (var handler in _handlers)
            {
                if (handler.PlatformView is AView view)
                    view.DetachFromWindow();
                handler.DisconnectHandler();
            }
            _handlers.Clear();
            _page?.SendDisappearing();
        }

        void Connect(Element element)
        {
            if (MauiContext!.CreateHandler(element) is { } handler)
            {
                _handlers.Add(handler);
                if (handler.PlatformView is AView view)
                {
                    LayOut(view);
                    view.AttachToWindow();
                }
            }
            foreach (var child in element.LogicalChildren)
                Connect(child);
        }

        /// <summary>The activity goes to the background.</summary>
        public void SendStopped() => Stopped?.Invoke(this, EventArgs.Empty);

        /// <summary>The activity finishes: the window shows nothing more.</summary>
        public void SendDestroying()
        {
            Hide();
            AView.SoftKeyboardChanged -= LayOut;
            MauiContext = null;
            Destroying?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Application : Element
    {
        Page? _mainPage;

        public Application()
        {
            Current = this;
        }

        public static Application? Current { get; private set; }

        public ResourceDictionary Resources { get; set; } = new();

        public IList<Window> Windows { get; } = new List<Window>();

        public Page? MainPage
        {
            get => _mainPage;
            set
            {
                _mainPage = value;
                foreach (var window in Windows)
                    window.Page = value;
            }
        }

        protected virtual Window CreateWindow(IActivationState? activationState) => new(MainPage);

        /// <summary>Creates the window for an activity and shows its page.</summary>
        internal Window OpenWindow(IActivationState activationState)
        {
            var window = CreateWindow(activationState);
            Windows.Add(window);
            window.Open(activationState.Context);
            return window;
        }
    }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific
{
    public enum WindowSoftInputModeAdjust
    {
        Pan,
        Resize,
    }

    public static class Application
    {
        public static readonly BindableProperty WindowSoftInputModeAdjustProperty = BindableProperty.CreateAttached(
            "WindowSoftInputModeAdjust", typeof(WindowSoftInputModeAdjust), typeof(Application), WindowSoftInputModeAdjust.Pan);
    }
}
