/*
 * Registers WidgetsHostControlHandler for WidgetsHostControl on the app builder and returns the
 * same builder, so calls can be chained.
 */
using Microsoft.Maui.Hosting;

namespace Widgets.Maui.Controls
{
    static public class WidgetsHostControlHandlerExt
    {
        static public MauiAppBuilder ConfigureWidgetsHostHandlers(this MauiAppBuilder builder)
        {
            builder.ConfigureMauiHandlers(handlers => {
                handlers.AddHandler<WidgetsHostControl, WidgetsHostControlHandler>();
            });
            return builder;
        }
    }
}
