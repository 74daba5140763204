/*
 * Shows a page whose padding follows platform insets while visible, lists every StateCodes value
 * in stateEntry, and hands back-button presses to a shared extension.
 */
using System.Linq;
using System.Reactive.Disposables;
using Misalio.Core;
using Services;
using Utils;

namespace Misalio.Pages2;

public partial class CompleteUserPage2
{
    readonly IPlatformInfo _platformInfo;
    /// <summary>
    /// Setting Disposable disposes the previous subscription, so OnAppearing and OnDisappearing
    /// keep at most one active.
    /// </summary>
    readonly SerialDisposable _insets = new();
    
    public CompleteUserPage2(IPlatformInfo platformInfo)
    {
        InitializeComponent();

        _platformInfo = platformInfo;
        _platformInfo.SubscribeInsets(p => Padding = p).Dispose();
        
        // Cleared first so that only StateCodes values remain in the list.
        stateEntry.Items.Clear();
        StateCodes.All.Select(it => it.Value)
            .ToList()
            .ForEach(stateEntry.Items.Add);
    }
    
    protected override void OnAppearing()
    {
        _insets.Disposable = _platformInfo.SubscribeInsets(p => Padding = p);
    }
    
    protected override void OnDisappearing()
    {
        _insets.Disposable = null;
    }

    protected override bool OnBackButtonPressed() =>
        this.OnBackButtonPressed(base.OnBackButtonPressed);
}
