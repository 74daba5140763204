/*
 * A labelled checkbox: the icon button and the title button both toggle the state, swap the icon
 * and report the new value to the optional callback. Setting Checked directly only updates the
 * icon; the callback runs only on taps.
 */
using System;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class CheckboxWidget : HorizontalStackWidget
{
    private readonly ButtonWidget _image;
    private readonly ImageRepository _imageRepository;
    private readonly Action<bool>? _changed;
    private bool _checked;

    public bool Checked
    {
        get => _checked;
        set
        {
            _checked = value;
            UpdateCheckbox();
        }
    }

    public CheckboxWidget(ImageRepository imageRepository, string title, Action<bool>? changed)
    {
        _imageRepository = imageRepository;
        _changed = changed;

        _image = new ButtonWidget
        {
            LayoutParams = new LayoutParams().WithLeft(0).WithSize(22, 22),
            ClickAction = Toggle
        };

        var text = new ButtonWidget
        {
            Text = title,
            TextColor = new RgbaColor(255, 255, 255),
            ClickAction = Toggle
        };

        // Fixes the label's width to the measured width of its title.
        text.LayoutParams = new LayoutParams().WithWidth(
                imageRepository.MeasureText(text).width
            );

        Spacing = 10;
        LayoutParams = new LayoutParams().WithHeight(22);
        Widgets = [_image, text];

        // Shows the unchecked icon at start, because _checked starts as false.
        UpdateCheckbox();
    }

    private void Toggle()
    {
        Checked = !Checked;
        // Invoked after the icon has already been updated by the Checked setter.
        _changed?.Invoke(Checked);
    }

    private void UpdateCheckbox()
    {
        _image.Icon = _checked
            ? _imageRepository.GetImage("ic_check_box_white_48dp.png")
            : _imageRepository.GetImage("ic_check_box_outline_blank_white_48dp.png");
    }
}
