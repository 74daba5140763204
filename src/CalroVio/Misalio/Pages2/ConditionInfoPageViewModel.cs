/*
 * Backs a page that shows a bundled HTML conditions guide in a web view. The HTML is read once and
 * shared by every instance, a Loading flag is raised for two seconds after construction, and
 * mailto and tel links go to the external app service instead of the view.
 */
namespace Misalio.Pages2;

using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Services;
using Utils;
using static AKUtils;

class ConditionInfoPageViewModel : NotifyPropertyChanged
{
    public bool Loading { get; private set; }
    public string Title { get; }
    public WebViewSource HtmlContent { get; }
    public Action Close { get; }
    readonly IExternalAppService _externalAppService;

    /// <summary>
    /// Delegates let the view pass raw event args; args of any other type are ignored.
    /// </summary>
    public Action<object> Navigating  => OnNavigating;
    public Action<object> Navigated => OnNavigated;

    public ConditionInfoPageViewModel(Action close, IExternalAppService externalAppService)
    {
        this.Close = close;
        this._externalAppService = externalAppService;
        Title = "Conditions guide";
        HtmlContent = new HtmlWebViewSource
        {
            Html = _html.Value,
        };
        Start();
    }

    /// <summary>
    /// Fire-and-forget: Loading clears after a fixed delay, not when the page finishes, and
    /// RaiseChanged follows each change so bindings update.
    /// </summary>
    async void Start()
    {
        Loading = true;
        RaiseChanged(nameof(Loading));
        await Task.Delay(2000);
        Loading = false;
        RaiseChanged(nameof(Loading));
    }

    void OnNavigating(object obj)
    {
        if (obj is not WebNavigatingEventArgs e)
            return;
        Trace(e.NavigationEvent, e.Source, e.Url);
        if (e.Url.StartsWith("mailto:") || e.Url.StartsWith("tel:"))
        {
            _externalAppService.OpenBrowser(e.Url);
            // Cancelling stops the web view from also trying to load the link itself.
            e.Cancel = true;
        }
    }

    void OnNavigated(object obj)
    {
        if (obj is not WebNavigatedEventArgs e)
            return;
        Trace(e.NavigationEvent, e.Source, e.Url, e.Result);
    }

    /// <summary>
    /// The file is read when the first view model is built, then reused.
    /// </summary>
    static readonly Lazy<string> _html = new (
        () => ImageUtils.GetText("condition_info.html")
    );
}
