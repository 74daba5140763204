using Misalio;
using Misalio.Storyboards;

namespace QuaveRex;
public partial class App : Application
{
	public App( MisalioServicesContainer misalioServices, Func<Task>? initAsync = null )
	{
		InitializeComponent();

		MainStoryboardRunner.Run( misalioServices, p => MainPage = p, initAsync );
	}
}
