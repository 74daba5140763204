/*
 * Registers the scanner with a view factory, so that each CameraScannerWidget is shown through a
 * new CameraScannerWidgetView built from that factory.
 */
using Android.Content;
using Android.Widget;
using CameraView.Droid;
using Utils;
using Widgets.Core;
using Widgets.Droid;
using Rect = Widgets.Core.Rect;

namespace Widgets.Camera.Droid {
    using static ViewExtentions;
    using static WidgetUtils;

    public class CameraWidgetModule {
        public static void Register(ViewFactory viewFactory) {
            viewFactory.RegisterView<CameraScannerWidget, CameraScannerWidgetView>(factory => new CameraScannerWidgetView(factory));
        }
    }
}
