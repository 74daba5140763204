/*
 * Plain content view with an empty constructor and no members of its own.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Misalio.Views
{
    public class BorderSecondary : ContentView
    {
        public BorderSecondary()
        {
        }
    }
}
