/*
 * Exposes a bindable Content widget on a MAUI view, so a handler can pick up changes to it by
 * property name.
 */
using Microsoft.Maui.Controls;
using Widgets.Core;

namespace Widgets.Maui.Controls
{
    public class WidgetsHostControl : View
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(AWidget), typeof(WidgetsHostControl));

        public AWidget? Content
        {
            get => (AWidget?)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }
}
