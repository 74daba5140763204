/*
 * Sets the page's Padding from platform insets, updating it only while the page is visible by
 * holding one subscription in a SerialDisposable.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Misalio.Views;
using Services;
using System.Reactive.Disposables;
using Utils;

namespace Misalio.Pages2;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WebBrowserPage2 : ContentPage
{
    public WebBrowserPage2(IPlatformInfo platformInfo)
    {
        _platformInfo = platformInfo;
        InitializeComponent();
        // Disposed right away, so only values delivered during this call reach Padding.
        _platformInfo.SubscribeInsets(p => Padding = p).Dispose();
    }

    private readonly IPlatformInfo _platformInfo;

    private readonly SerialDisposable _insets = new();

    protected override void OnAppearing()
    {
        // Assigning disposes any earlier subscription, so repeated appearances never stack
        // handlers.
        _insets.Disposable = _platformInfo.SubscribeInsets(p => Padding = p);
    }

    protected override void OnDisappearing()
    {
        // Disposes the current subscription so a hidden page stops reacting to inset changes.
        _insets.Disposable = null;
    }

    protected override bool OnBackButtonPressed() => PageUtils.OnBackButtonPressed(this, base.OnBackButtonPressed);
}
