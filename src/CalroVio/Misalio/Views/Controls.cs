/*
 * Defines the app's custom controls as templated views. Their bindable properties feed the control
 * templates built in code elsewhere, and each control holds only state. The file also defines a
 * box whose background colour comes from a CSS string, and a XAML markup extension that builds
 * grid columns. The assembly-level XmlnsDefinition maps Misalio.Views into the default MAUI XAML
 * namespace, so XAML can use these controls without a prefix. ButtonBase and CheckboxImage get
 * their tap handling through AddTapAction, which adds a TapGestureRecognizer to the view.
 */
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Utils;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Misalio.Views")]

namespace Misalio.Views
{
    /// <summary>An entry with a caption above it; its look comes from TextBoxTemplate.</summary>
    public class TextBox : TemplatedView
    {
        /// <summary>
        /// Text binds two-way by default, so typing in the templated entry flows back to the bound
        /// source. Its default value is null.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextBox), null, BindingMode.TwoWay);
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(TextBox));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(TextBox));
        /// <summary>
        /// The default is Keyboard.Default rather than null, so the getter's cast and
        /// null-forgiving operator hold when nothing is set.
        /// </summary>
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(TextBox), Keyboard.Default);
        /// <summary>
        /// No default is given, so the property starts as default(bool), which is false.
        /// </summary>
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(TextBox));

        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string? Label { get => (string?)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public string? Placeholder { get => (string?)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty)!; set => SetValue(KeyboardProperty, value); }
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty)!; set => SetValue(IsPasswordProperty, value); }
    }

    /// <summary>A button: a tap runs its command while it is enabled.</summary>
    public abstract class ButtonBase : TemplatedView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ButtonBase));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ButtonBase));

        /// <summary>
        /// The tap handler is added once per instance, here in the constructor. It checks IsEnabled
        /// at tap time, so disabling the button later stops taps without removing the recognizer.
        /// Execute is called with null, and CanExecute is never consulted.
        /// </summary>
        protected ButtonBase()
        {
            this.AddTapAction(() =>
            {
                if (IsEnabled)
                    Command?.Execute(null);
            });
        }

        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    }

    /// <summary>
    /// Behaves exactly as ButtonBase; only the type differs.
    /// </summary>
    public class ButtonPrimary : ButtonBase
    {
    }

    public class ButtonSecondary : ButtonBase
    {
    }

    public class PickerButton : TemplatedView
    {
    }

    public class PickerMiniButton : TemplatedView
    {
    }

    public class PickerDialog : TemplatedView
    {
    }

    public class DialogBox : TemplatedView
    {
    }

    /// <summary>A check box with its caption; a tap toggles it.</summary>
    public class CheckboxImage : TemplatedView
    {
        /// <summary>
        /// IsChecked is two-way by default, so a toggle made by a tap is written back to the bound
        /// source.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckboxImage), false, BindingMode.TwoWay);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CheckboxImage));

        public CheckboxImage()
        {
            // Each tap flips IsChecked through the property setter, so bindings and the template's
            // image update. Unlike ButtonBase, this handler does no IsEnabled check.
            this.AddTapAction(() => IsChecked = !IsChecked);
        }

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty)!; set => SetValue(IsCheckedProperty, value); }
        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    public class Loading : TemplatedView
    {
    }

    public class LoadingWithText : TemplatedView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(LoadingWithText));

        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    public class PopupWithTitleAndText : TemplatedView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(PopupWithTitleAndText));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(PopupWithTitleAndText));

        public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    /// <summary>A short status: a black line, then a red and a green one, each shown when set.</summary>
    public class ToastView : TemplatedView
    {
        public static readonly BindableProperty BlackTextProperty = BindableProperty.Create(nameof(BlackText), typeof(string), typeof(ToastView));
        public static readonly BindableProperty RedTextProperty = BindableProperty.Create(nameof(RedText), typeof(string), typeof(ToastView));
        public static readonly BindableProperty GreenTextProperty = BindableProperty.Create(nameof(GreenText), typeof(string), typeof(ToastView));

        public string? BlackText { get => (string?)GetValue(BlackTextProperty); set => SetValue(BlackTextProperty, value); }
        public string? RedText { get => (string?)GetValue(RedTextProperty); set => SetValue(RedTextProperty, value); }
        public string? GreenText { get => (string?)GetValue(GreenTextProperty); set => SetValue(GreenTextProperty, value); }
    }

    /// <summary>The no-internet notice; its button runs the command.</summary>
    public class NoInternet : TemplatedView
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(NoInternet));

        public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    }

    /// <summary>A box drawn from a little CSS: its background colour.</summary>
    public class CssView : ContentView
    {
        /// <summary>
        /// This property is write-only. The CSS text is parsed once when set, only its background
        /// declaration is used, and nothing is kept to read back.
        /// </summary>
        public string? Css
        {
            set
            {
                // Splits on ';' into declarations and each declaration on ':' into name and value,
                // then takes the first one whose trimmed name is exactly "background". For
                // example, "color: red; background: #FF0000" yields ["background", " #FF0000"].
                // The comparison is case-sensitive, so "Background" is not matched. A null value
                // gives null.
                var background = value?.Split(';').Select(it => it.Split(':')).FirstOrDefault(it => it[0].Trim() == "background");
                // With no background declaration the box is transparent. Otherwise the trimmed
                // value goes to Color.Parse, so " #FF0000" becomes red.
                BackgroundColor = background == null ? Colors.Transparent : Color.Parse(background[1].Trim());
            }
        }
    }
}

namespace Misalio
{
    /// <summary>Grid columns from "*/*/40": one column per part, a star or a width.</summary>
    public class ColumnsExtension : Microsoft.Maui.Controls.Xaml.IMarkupExtension
    {
        /// <summary>
        /// Defaults to a single star column when Source is not set.
        /// </summary>
        public string Source { get; set; } = "*";

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var columns = new ColumnDefinitionCollection();
            foreach (var part in Source.Split('/'))
            {
                columns.Add(new ColumnDefinition { Width = part == "*" ? GridLength.Star : new GridLength(double.Parse(part)) });
            }
            return columns;
        }
    }
}
