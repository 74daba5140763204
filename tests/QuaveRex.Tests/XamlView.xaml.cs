/*
 * InitializeComponent loads the XAML, and the two properties expose its named entry and label to
 * the tests.
 */
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace QuaveRex.Tests;

public partial class XamlView : ContentView
{
    public XamlView()
    {
        InitializeComponent();
    }

    public Entry NameEntry => name;

    public Label GreetingLabel => greeting;
}

/// <summary>
/// As a markup extension it returns itself, which lets it serve as a converter that prefixes
/// "Hello, ". ConvertBack throws, so it converts in one direction only.
/// </summary>
class GreetingExtension : IValueConverter, IMarkupExtension
{
    public object ProvideValue(IServiceProvider serviceProvider) => this;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => $"Hello, {value}";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
