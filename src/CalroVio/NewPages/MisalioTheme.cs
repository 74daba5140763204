/*
 * A theme that adds a single style turning off interaction animations for every ButtonWidget it is
 * applied to.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class MisalioTheme : Theme
{
    public MisalioTheme()
    {
        var buttonStyle = new Style<ButtonWidget>().Add(_ => _.AnimateInteractionsValue, false);
        Add(buttonStyle);
    }
}
