/*
 * MAUI handlers that back views with plain Android widgets. Each handler builds its native view
 * from its own Context. Only the entry maps properties: it carries Text and Placeholder to the
 * EditText and copies typed text back. The web view handler adds the app's extra user-agent text
 * when it creates the native view.
 */
using Android.Widget;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using AView = Android.Views.View;

namespace Renderers
{
    /// <summary>A view drawn by its Android view.</summary>
    public class CustomView : Microsoft.Maui.Controls.View
    {
    }

    public class CustomViewRenderer : ViewHandler<CustomView, AView>
    {
        public CustomViewRenderer() : base(new PropertyMapper<CustomView, CustomViewRenderer>()) { }

        protected override AView CreatePlatformView() => new(Context);
    }

    public class DefaultImageRenderer : ViewHandler<Image, ImageView>
    {
        public DefaultImageRenderer() : base(new PropertyMapper<Image, DefaultImageRenderer>()) { }

        protected override ImageView CreatePlatformView() => new(Context);
    }

    /// <summary>An entry as an Android edit text, the text going both ways.</summary>
    public class DefaultEntryRenderer : ViewHandler<Entry, EditText>
    {
        static readonly PropertyMapper<Entry, DefaultEntryRenderer> Mapper = new()
        {
            [nameof(Entry.Text)] = (handler, entry) => { if (handler.PlatformView.Text != entry.Text) handler.PlatformView.Text = entry.Text; },
            [nameof(Entry.Placeholder)] = (handler, entry) => handler.PlatformView.Hint = entry.Placeholder,
        };

        public DefaultEntryRenderer() : base(Mapper) { }

        protected override EditText CreatePlatformView() => new(Context);

        /// <summary>
        /// Hooked on connect and removed on disconnect, so a detached EditText stops writing into
        /// this entry.
        /// </summary>
        protected override void ConnectHandler(EditText platformView) => platformView.TextChanged += OnTextChanged;

        protected override void DisconnectHandler(EditText platformView) => platformView.TextChanged -= OnTextChanged;

        void OnTextChanged(object? sender, EventArgs e) => VirtualView.Text = PlatformView.Text;
    }

    /// <summary>A web view as an Android web view, whose user agent names the app.</summary>
    public class DefaultWebViewRenderer2 : ViewHandler<Microsoft.Maui.Controls.WebView, Android.Webkit.WebView>
    {
        public DefaultWebViewRenderer2() : base(new PropertyMapper<Microsoft.Maui.Controls.WebView, DefaultWebViewRenderer2>()) { }

        protected override Android.Webkit.WebView CreatePlatformView()
        {
            var webView = new Android.Webkit.WebView(Context);
            // Read as each web view is made, so a later change to Device.additionalUserAgent
            // affects only web views created afterwards.
            webView.Settings.UserAgentString += " " + QuaveRex.Device.additionalUserAgent;
            return webView;
        }
    }
}
