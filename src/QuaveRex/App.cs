/*
 * Builds the XAML-defined app, sets a user-agent string, then lets the storyboard runner assign
 * pages.
 */
using Microsoft.Maui.Controls;
using Misalio;
using Misalio.Storyboards;

namespace QuaveRex;
public partial class App : Application
{
	public App( MisalioServicesContainer services, Func<Task>? waitForValues = null )
	{
		InitializeComponent();

		Device.additionalUserAgent = "QuaveRex/2.0";

		// The runner sets MainPage via this callback.
		MainStoryboardRunner.Run( services, p => MainPage = p, waitForValues );
	}
}
