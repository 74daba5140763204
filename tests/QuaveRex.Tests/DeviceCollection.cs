using Device;

namespace QuaveRex.Tests;

/// <summary>
/// The tests that use the device (its camera, its looper, the app's statics) run one after another,
/// with the server stand-in started once on a free loopback port.
/// </summary>
[CollectionDefinition("Device")]
public class DeviceCollection : ICollectionFixture<ServerFixture>
{
}

public sealed class ServerFixture : IAsyncLifetime
{
    Microsoft.AspNetCore.Builder.WebApplication? _server;

    public async Task InitializeAsync()
    {
        var url = $"http://127.0.0.1:{Phone.FreePort()}";
        _server = MisalioServer.Server.Create(url);
        await _server.StartAsync();
        Environment.SetEnvironmentVariable("MISALIO_API_URL", url);
    }

    public Task DisposeAsync() => _server!.StopAsync();

    /// <summary>A new, empty data folder for the app, as on a new install.</summary>
    public static string NewInstall()
    {
        var folder = Path.Combine(Path.GetTempPath(), $"quaverex-{Guid.NewGuid():N}");
        Android.Content.Context.DataDirectory = folder;
        Android.Hardware.Camera.Picture = null;
        Microsoft.Maui.Controls.Alert.Shown.Clear();
        return folder;
    }
}
