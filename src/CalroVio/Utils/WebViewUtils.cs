/*
 * Defines the attached properties NavigatingCommand and NavigatedCommand, so a WebView's
 * navigation events can be bound to ICommands in XAML. Setting a command hooks a shared static
 * handler onto the view's event. On each event the handler looks up the view's current command and
 * runs it with the event args.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Utils
{
    class WebViewUtils
    {
        // Navigating Command

        public static readonly BindableProperty NavigatingCommandProperty =
            BindableProperty.CreateAttached("NavigatingCommand", typeof(ICommand), typeof(WebViewUtils), default(ICommand),
                propertyChanged: OnNavigatingCommandChanged);

        /// <summary>
        /// Plain attached-property getter, usable on any bindable object, not only a WebView.
        /// </summary>
        public static ICommand GetNavigatingCommand(BindableObject bindable)
        {
            return (ICommand)bindable.GetValue(NavigatingCommandProperty);
        }

        public static void SetNavigatingCommand(BindableObject bindable, ICommand value)
        {
            bindable.SetValue(NavigatingCommandProperty, value);
        }

        /// <summary>
        /// Setting it on anything other than a WebView stores the value but hooks no event.
        /// </summary>
        static void OnNavigatingCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is WebView webView))
                return;

            // Removing the handler first keeps it attached at most once when a command is
            // replaced, and setting null leaves it removed.
            webView.Navigating -= WebViewOnNavigating;

            if (newValue != null)
                webView.Navigating += WebViewOnNavigating;
        }

        /// <summary>
        /// The handler is static and shared, so it reads the command from the sender instead of
        /// holding a reference to it.
        /// </summary>
        static void WebViewOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (!(sender is WebView webView))
                return;

            var command = GetNavigatingCommand(webView);

            // The event args, for example the target URL or the Cancel flag, are the command
            // parameter; CanExecute is not checked first.
            command?.Execute(e);
        }

        // Navigated Command

        public static readonly BindableProperty NavigatedCommandProperty =
            BindableProperty.CreateAttached("NavigatedCommand", typeof(ICommand), typeof(WebViewUtils), default(ICommand),
                propertyChanged: OnNavigatedCommandChanged);

        /// <summary>
        /// Plain attached-property getter for the command that runs after navigation ends.
        /// </summary>
        public static ICommand GetNavigatedCommand(BindableObject bindable)
        {
            return (ICommand)bindable.GetValue(NavigatedCommandProperty);
        }

        public static void SetNavigatedCommand(BindableObject bindable, ICommand value)
        {
            bindable.SetValue(NavigatedCommandProperty, value);
        }

        /// <summary>
        /// Works like OnNavigatingCommandChanged: only WebViews get the handler, and setting null
        /// removes it.
        /// </summary>
        static void OnNavigatedCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is WebView webView))
                return;

            // Removing before adding keeps a single subscription when the command changes.
            webView.Navigated -= WebViewOnNavigated;

            if (newValue != null)
                webView.Navigated += WebViewOnNavigated;
        }

        static void WebViewOnNavigated(object sender, WebNavigatedEventArgs e)
        {
            if (!(sender is WebView webView))
                return;

            var command = GetNavigatedCommand(webView);

            // Runs with the WebNavigatedEventArgs, which include the URL and the navigation
            // result; a null command does nothing.
            command?.Execute(e);
        }
    }
}
