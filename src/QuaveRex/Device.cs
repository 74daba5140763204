namespace QuaveRex;

/// <summary>How this app presents itself on the device.</summary>
public static class Device
{
	/// <summary>Added to the user agent of the app's web views.</summary>
	public static string additionalUserAgent = "";

	/// <summary>The staging run that drives the app without its screens, when one does; otherwise null.</summary>
	public static StagingRunner? StagingRun;
}

public class StagingRunner
{
	/// <summary>
	/// Runs the action at once on the caller's thread and returns its task.
	/// </summary>
	public Task InvokeActionAsync(Func<Task> action) => action();
}
