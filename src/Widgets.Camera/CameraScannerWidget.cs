/*
 * Camera preview widget whose scan mode, torch and latest frame are held in bindable values, so
 * that the platform view and the page can both set and follow them. The properties only read and
 * write those values.
 */
using Widgets.Core;

namespace Widgets.Camera
{
    public enum CameraScannerWidgetMode
    {
        ANY,
        TEXT,
        BARCODE,
        COLOR,
    }

    /// <summary>The camera's preview; it hands on each frame it sees with what was detected in it.</summary>
    public class CameraScannerWidget : AWidget
    {
        public readonly BindableValue<CameraScannerWidgetMode> ScanModeValue = new(CameraScannerWidgetMode.ANY);
        public readonly BindableValue<bool> TorchValue = new(false);
        public readonly BindableValue<FrameResult?> FrameValue = new(null);

        public CameraScannerWidgetMode ScanMode
        {
            get => ScanModeValue.Value;
            set => ScanModeValue.Value = value;
        }

        public bool Torch
        {
            get => TorchValue.Value;
            set => TorchValue.Value = value;
        }

        public FrameResult? Frame
        {
            // Write-only: the platform side pushes each frame here, and readers follow FrameValue.
            set => FrameValue.Value = value;
        }
    }
}
