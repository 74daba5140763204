/*
 * Connects WidgetsHostControl to Android. The platform view is built from a root widget that the
 * handler owns, and the mapper copies the control's Content into that root each time it is mapped.
 */
using Android.Views;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;
using Widgets.Droid;

namespace Widgets.Maui.Controls;

public class WidgetsHostControlHandler : ViewHandler<WidgetsHostControl, ViewGroup>
{
    public static PropertyMapper<WidgetsHostControl, WidgetsHostControlHandler> ViewMapper = new PropertyMapper<WidgetsHostControl, WidgetsHostControlHandler>
    {
        ["Content"] = MapContent,
    };

    public static CommandMapper<WidgetsHostControl, WidgetsHostControlHandler> CommandMapper = new CommandMapper<WidgetsHostControl, WidgetsHostControlHandler>();

    private readonly Core.RootWidget _rootWidget = new();

    public WidgetsHostControlHandler() : base(ViewMapper, CommandMapper)
    {
    }

    protected override ViewGroup CreatePlatformView()
    {
        return ViewFactoryServiceContainer.GetFactory(Context).GetView(_rootWidget);
    }

    protected override void ConnectHandler(ViewGroup platformView)
    {
        base.ConnectHandler(platformView);
    }

    protected override void DisconnectHandler(ViewGroup platformView)
    {
        // Setting the root's content to null on disconnect drops its reference to the hosted
        // widget.
        _rootWidget.Content = null;
        base.DisconnectHandler(platformView);
    }

    private static void MapContent(WidgetsHostControlHandler handler, WidgetsHostControl control)
    {
        handler._rootWidget.Content = control.Content;
    }
}
