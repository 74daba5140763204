/*
 * Tracks platform insets as page padding only while the page is visible, and sends back presses
 * through a shared helper.
 */
using System.Reactive.Disposables;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Services;
using Utils;

namespace Misalio.Pages2;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ConditionInfoPage : ContentPage
{
    private readonly IPlatformInfo _platformInfo;
    /// <summary>
    /// Assigning a new subscription disposes the one it replaces, so appearing again never stacks
    /// handlers.
    /// </summary>
    private readonly SerialDisposable _insets = new();

    public ConditionInfoPage(IPlatformInfo platformInfo)
    {
        _platformInfo = platformInfo;
        InitializeComponent();

        // Padding set here can only come from a callback run during subscription, since the
        // subscription is disposed at once.
        _platformInfo.SubscribeInsets(p => Padding = p).Dispose();
    }

    protected override void OnAppearing()
    {
        _insets.Disposable = _platformInfo.SubscribeInsets(p => Padding = p);
    }

    protected override void OnDisappearing()
    {
        // Setting null disposes the held subscription.
        _insets.Disposable = null;
    }

    protected override bool OnBackButtonPressed()
    {
        return PageUtils.OnBackButtonPressed(this, base.OnBackButtonPressed);
    }
}
