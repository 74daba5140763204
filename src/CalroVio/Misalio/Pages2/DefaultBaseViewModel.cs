/*
 * Base for page view models that keeps Loading and NoInternet flags with change notifications, and
 * wraps actions so Loading turns on and one frame passes before the action runs, optionally behind
 * an internet check.
 */
using System;
using Misalio.Core.Services;
using Utils;

namespace Misalio.Pages2;

class DefaultBaseViewModel : NotifyPropertyChanged
{
    private bool _loading;
    public bool Loading
    {
        get => _loading;
        set => Setter(ref _loading, value, nameof(Loading));
    }

    private bool _noInternet;
    public bool NoInternet
    {
        get => _noInternet;
        set => Setter(ref _noInternet, value, nameof(NoInternet));
    }

    public Action NoInternetClose => () => NoInternet = false;

    public Action WithLoading(Action action) =>      
        async () => {
            Loading = true;
            await Tasks.NextFrame();
            action();
        };

    /// <summary>
    /// On success Loading is left true for the wrapped action to handle; only the offline path
    /// clears it and raises NoInternet.
    /// </summary>
    public Action WithCheckInternet(Action action) =>
        async () => {
            Loading = true;
            await Tasks.NextFrame();
            if (await MisalioApi.CheckInternet())
            {
                action();
            }
            else
            {
                NoInternet = true;
                Loading = false;
            }
        };
}
