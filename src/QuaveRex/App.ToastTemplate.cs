/*
 * Builds the toast's visual tree in code rather than XAML: a root Grid holds a centred one-cell
 * badge in which a white, CSS-rounded background sits behind a vertical stack of three status
 * labels. Each label takes its text from a property of the templated parent, and its visibility
 * from the same property through a converter. ToastViewTemplate's LoadDataTemplate returns a new
 * tree from LoadStatusTemplate on each call.
 */
using Misalio.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Utils;

namespace QuaveRex;

public partial class App
{
    /// <summary>The toast's look: the status lines of LoadStatusTemplate.</summary>
    class ToastViewTemplate
    {
        public App? root;

        public object LoadDataTemplate() => LoadStatusTemplate();
    }

    static object LoadStatusTemplate()
    {
        var root = new Grid();

        var badge = new Grid
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
        };
        // A single Auto row and column make the background and the text stack share one cell, so
        // the background is sized from the text.
        badge.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        badge.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // The negative margin pushes the background past the cell by 32 on the left and right and
        // 4 on the top and bottom, so it is 64 wider and 8 taller than the text.
        var background = new CssView
        {
            Margin = new Thickness(-32d, -4d),
        };
        background.SetValue(ImageUtils.CssProperty, "background:#FFFFFF;border-radius:50%;");
        // Added before the texts so it is drawn beneath them.
        badge.Children.Add(background);

        var texts = new StackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Spacing = 0d,
        };
        // Lines stack top to bottom in this order, with Spacing 0 between them.
        texts.Children.Add(CreateStatusLabel("BlackText", Colors.Black, FontAttributes.None));
        texts.Children.Add(CreateStatusLabel("RedText", Color.FromArgb("#DB4437"), FontAttributes.Bold));
        texts.Children.Add(CreateStatusLabel("GreenText", Color.FromArgb("#4EB25F"), FontAttributes.Bold));
        badge.Children.Add(texts);

        root.Children.Add(badge);
        return root;
    }

    static Label CreateStatusLabel(string path, Color textColor, FontAttributes fontAttributes)
    {
        var label = new Label
        {
            TextColor = textColor,
            FontAttributes = fontAttributes,
            FontSize = 16d,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.Center,
        };
        var nullToFalse = new NullToFalseExtension();
        label.SetBinding(Label.TextProperty, new TemplateBinding(path));
        // The same path also drives IsVisible through the NullToFalseExtension converter.
        label.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding(path, converter: nullToFalse));
        return label;
    }
}
