using Microsoft.Maui.Controls;
using Widgets.Core;
using Widgets.Maui.Controls;

namespace Misalio.Pages2
{
    /// <summary>A page that shows a widget, such as the home (scanner) screen.</summary>
    public class WidgetsHostPage : ContentPage
    {
        readonly WidgetsHostControl _host = new();

        public WidgetsHostPage()
        {
            Content = _host;
        }

        public AWidget? ContentWidget
        {
            get => _host.Content;
            set => _host.Content = value;
        }

        /// <summary>Handles the hardware back button: true when it was handled.</summary>
        public Func<bool>? BackPressedCommand { get; set; }

        /// <summary>
        /// Only a missing handler falls back to the base behaviour. A handler's false is returned
        /// as is, not passed on to base.
        /// </summary>
        protected override bool OnBackButtonPressed() => BackPressedCommand?.Invoke() ?? base.OnBackButtonPressed();
    }
}
