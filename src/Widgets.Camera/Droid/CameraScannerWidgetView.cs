/*
 * Adapts the Android camera scanner view to the widget model. Assigning a widget rebuilds this
 * view's subscriptions to the widget's scan mode and torch values, and each camera frame is turned
 * into a FrameResult and written to the widget's Frame. All subscriptions live in one composite
 * that is cleared on every widget change, so the previous widget's bindings go before new ones are
 * added. Detector output is copied into DetectorResult types, with each corner point cast to
 * Vector2.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using CameraView.Droid;
using System;
using System.Linq;
using Utils;
using Widgets.Core;
using Widgets.Droid;
using Rect = Widgets.Core.Rect;

namespace Widgets.Camera.Droid {
    using static ViewExtentions;
    using static WidgetUtils;

    public class CameraScannerWidgetView : CameraScannerView, IWidgetView {
        private readonly ViewFactory _factory;
        public View AndroidView => this;
        /// <summary>
        /// The setter casts explicitly, so assigning any widget that is not a CameraScannerWidget
        /// throws InvalidCastException.
        /// </summary>
        public AWidget Widget { get => WidgetValue.Value; set => WidgetValue.Value = (CameraScannerWidget)value; }
        readonly CompositeDisposable _disposables = [];
        public readonly BindableValue<CameraScannerWidget> WidgetValue = new(null);

        public CameraScannerWidgetView(ViewFactory factory) : base(factory.Context) {
            _factory = factory;
            LayoutParameters = new FrameLayout.LayoutParams(0, 0);
            // Every change of WidgetValue, including one made through Widget, runs
            // OnWidgetChanged.
            WidgetValue.Changed += OnWidgetChanged;
            FrameReady += CameraScannerWidgetView_FrameReady;
        }

        private void OnWidgetChanged() {
            // Cleared before the null check, so setting the widget to null still removes the old
            // subscriptions.
            _disposables.Clear();
            var widget = WidgetValue.Value;
            if (widget == null)
                return;
            widget.BasicSubscriptions(this, _factory, _disposables);
            widget.ScanModeValue.Subscribe(OnScanModeChanged, _disposables);
            widget.TorchValue.Subscribe(OnTorchChanged, _disposables);
        }

        private void CameraScannerWidgetView_FrameReady(CameraView.Droid.FrameViewResult viewResult) {
            var widget = WidgetValue.Value;
            // Frames that arrive while no widget is assigned are dropped.
            if (widget == null)
                return;
            // The pixel reader is a lambda over viewResult, so pixels are read only when the
            // widget calls it.
            var frame = new FrameResult(
                CreateDetectorResult(viewResult.DetectorResult), 
                viewResult.Width,
                viewResult.Height,
                viewResult.Rotation,
                (x,y) => new RgbaColor(viewResult.GetRgbaPixel(x, y)));
            widget.Frame = frame;
        }

        private DetectorResult CreateDetectorResult(CameraView.Droid.DetectorViewResult detectorViewResult) {
            // A frame without detector output still reaches the widget, with a null
            // DetectorResult.
            if (detectorViewResult == null)
                return null;
            // Select is deferred, so the converters run only when these sequences are enumerated.
            var textBlocks = detectorViewResult.TextBlocks.Select(CreateTextBlock);
            var barcodes = detectorViewResult.Barcodes.Select(CreateBarcode);
            return new DetectorResult(detectorViewResult.CameraWidth, detectorViewResult.CameraHeight, textBlocks, barcodes);
        }

        private DetectorResult.TextBlock CreateTextBlock(CameraView.Droid.DetectorViewResult.TextBlock source) {
            return new DetectorResult.TextBlock(source.Text, (Vector2)source.P1, (Vector2)source.P2, (Vector2)source.P3, (Vector2)source.P4);
        }

        private DetectorResult.Barcode CreateBarcode(CameraView.Droid.DetectorViewResult.Barcode source) {
            return new DetectorResult.Barcode(source.Value, (Vector2)source.P1, (Vector2)source.P2, (Vector2)source.P3, (Vector2)source.P4);
        }

        /// <summary>
        /// COLOR turns detection off with None. Any mode not listed here leaves the current scan
        /// mode unchanged.
        /// </summary>
        private void OnScanModeChanged(CameraScannerWidgetMode mode) {
            switch(mode) {
                case CameraScannerWidgetMode.ANY:
                    SetScanMode(CameraView.Droid.CameraScannerViewMode.BarcodeAndText);
                    break;
                case CameraScannerWidgetMode.TEXT:
                    SetScanMode(CameraView.Droid.CameraScannerViewMode.TextOnly);
                    break;
                case CameraScannerWidgetMode.BARCODE:
                    SetScanMode(CameraView.Droid.CameraScannerViewMode.BarcodeOnly);
                    break;
                case CameraScannerWidgetMode.COLOR:
                    SetScanMode(CameraView.Droid.CameraScannerViewMode.None);
                    break;
            }
        }

        private void OnTorchChanged(bool enable) {
            SetTorch(enable);
        }
    }
}
