/*
 * Builds, in code, the visual trees that the templated views of Misalio.Views show. Each
 * ViewTemplate subclass returns a new tree from LoadDataTemplate. The tree is wired to its
 * templated parent through TemplateBindings that use the parent's property names, so a change to a
 * control's property reaches the template's elements. The shared helpers make two things: a bound
 * label that hides itself while its text is null, and a dimmed overlay grid used by the loading
 * and popup views.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Utils;

namespace Misalio.Views
{
    /// <summary>The looks of the app's templated views: each makes the visual tree that a view's control template shows.</summary>
    public abstract class ViewTemplate
    {
        public Application? root;

        /// <summary>
        /// Returns the root element for a control template; each subclass below builds a new tree
        /// on every call.
        /// </summary>
        public abstract object LoadDataTemplate();

        protected static Label Text(string path, double fontSize = 16, Color? color = null)
        {
            var label = new Label { FontSize = fontSize, TextColor = color ?? Colors.Black };
            // The label's text and its visibility bind to the same parent property.
            // NullToFalseExtension turns null into false, so the label disappears while the
            // property is unset. An empty string is not null, so it keeps the label visible.
            label.SetBinding(Label.TextProperty, new TemplateBinding(path));
            label.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding(path, converter: new NullToFalseExtension()));
            return label;
        }

        protected static Grid Overlay(params View[] children)
        {
            // The colour is ARGB: an alpha of 0x59 (89/255, about 35%) over black, which dims
            // whatever lies beneath.
            var grid = new Grid { BackgroundColor = Color.FromArgb("#59000000") };
            // The grid has no row or column definitions, so all children share its one cell and
            // are drawn on top of each other.
            foreach (var child in children)
                grid.Children.Add(child);
            return grid;
        }
    }

    public class TextBoxTemplate : ViewTemplate
    {
        public override object LoadDataTemplate()
        {
            var entry = new Entry();
            // Each Entry property is bound to the TextBox property of the same name. Entry.Text is
            // two-way by default, so typed text flows back up to TextBox.Text.
            entry.SetBinding(Entry.TextProperty, new TemplateBinding(nameof(TextBox.Text)));
            entry.SetBinding(Entry.PlaceholderProperty, new TemplateBinding(nameof(TextBox.Placeholder)));
            entry.SetBinding(Entry.KeyboardProperty, new TemplateBinding(nameof(TextBox.Keyboard)));
            entry.SetBinding(Entry.IsPasswordProperty, new TemplateBinding(nameof(TextBox.IsPassword)));
            // The caption sits above the entry in a smaller 12-point font, in black at alpha 0x66
            // (40%). The caption hides itself while Label is null.
            return new StackLayout { Spacing = 4, Children = { Text(nameof(TextBox.Label), 12, Color.FromArgb("#66000000")), entry } };
        }
    }

    public class ButtonPrimaryTemplate : ViewTemplate
    {
        /// <summary>
        /// The caption is made with Text(), so a button whose Text is null shows only its
        /// background colour.
        /// </summary>
        public override object LoadDataTemplate() =>
            new Grid { BackgroundColor = Color.FromArgb("#52BEFF"), Children = { Text(nameof(ButtonBase.Text), 16, Colors.White) } };
    }

    public class ButtonSecondaryTemplate : ViewTemplate
    {
        public override object LoadDataTemplate() =>
            new Grid { BackgroundColor = Colors.White, Children = { Text(nameof(ButtonBase.Text), 16, Color.FromArgb("#52BEFF")) } };
    }

    public class CheckboxImageTemplate : ViewTemplate
    {
        public override object LoadDataTemplate()
        {
            var box = new Image { WidthRequest = 22, HeightRequest = 22 };
            // The binding targets the attached ResourceProperty, not Source. The converter turns
            // IsChecked into a file name, and ImageUtils then finds that name among the embedded
            // resources and loads it.
            box.SetBinding(ImageUtils.ResourceProperty, new TemplateBinding(nameof(CheckboxImage.IsChecked), converter: new CheckboxResource()));
            return new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10, Children = { box, Text(nameof(CheckboxImage.Text)) } };
        }

        sealed class CheckboxResource : IValueConverter
        {
            /// <summary>
            /// Only a boxed true gives the checked image; false, null and any other value give the
            /// empty box.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                value is true ? "ic_check_box_white_48dp.png" : "ic_check_box_outline_blank_white_48dp.png";

            /// <summary>
            /// Throws, so this converter works only in one-way bindings.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
        }
    }

    public class LoadingTemplate : ViewTemplate
    {
        public override object LoadDataTemplate() =>
            Overlay(new ActivityIndicator { IsRunning = true, Color = Colors.White }, new Label { Text = "LOADING", TextColor = Colors.White });
    }

    public class LoadingWithTextTemplate : ViewTemplate
    {
        public override object LoadDataTemplate() =>
            Overlay(new ActivityIndicator { IsRunning = true, Color = Colors.White }, Text(nameof(LoadingWithText.Text), 16, Colors.White));
    }

    public class PopupWithTitleAndTextTemplate : ViewTemplate
    {
        public override object LoadDataTemplate() =>
            Overlay(new StackLayout
            {
                BackgroundColor = Colors.White,
                Padding = new Thickness(20),
                Children = { Text(nameof(PopupWithTitleAndText.Title), 20), Text(nameof(PopupWithTitleAndText.Text)) },
            });
    }

    public class NoInternetTemplate : ViewTemplate
    {
        public override object LoadDataTemplate()
        {
            // The OK button is itself a templated ButtonPrimary. Binding its Command to
            // NoInternet.Command makes a tap on OK run the command that was given to the notice.
            var ok = new ButtonPrimary { Text = "OK", HeightRequest = 48 };
            ok.SetBinding(ButtonBase.CommandProperty, new TemplateBinding(nameof(NoInternet.Command)));
            return new StackLayout
            {
                BackgroundColor = Colors.White,
                Padding = new Thickness(20),
                Children =
                {
                    new Label { Text = "No internet connection available", FontSize = 20 },
                    new Label { Text = "Your device is not connected to the internet, please make sure your connection is working.", FontSize = 16 },
                    ok,
                },
            };
        }
    }

    public class BorderSecondaryTemplate : ViewTemplate
    {
        public override object LoadDataTemplate() => new Grid { BackgroundColor = Color.FromArgb("#E3E3E3") };
    }

    public class PickerButtonTemplate : ViewTemplate
    {
        public override object LoadDataTemplate() => new Grid();
    }

    public class PickerMiniButtonTemplate : ViewTemplate
    {
        public override object LoadDataTemplate() => new Grid();
    }

    public class PickerDialogTemplate : ViewTemplate
    {
        public override object LoadDataTemplate() => new Grid();
    }

    public class DialogBoxTemplate : ViewTemplate
    {
        public override object LoadDataTemplate() => new Grid();
    }
}
