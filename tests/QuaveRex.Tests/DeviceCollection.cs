using Device;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace QuaveRex.Tests;

/// <summary>
/// The tests that use the device (its camera, its looper, the app's statics) run one after another,
/// with the server stand-in started once on a free loopback port.
/// </summary>
[CollectionDefinition("Device")]
public class DeviceCollection : ICollectionFixture<ServerFixture>
{
}

/// <summary>
/// Starts the server once for the collection and publishes its URL through MISALIO_API_URL, which
/// the app reads.
/// </summary>
public sealed class ServerFixture : IAsyncLifetime
{
    WebApplication? _server;

    public async Task InitializeAsync()
    {
        var url = $"http://127.0.0.1:{Phone.FreePort()}";
        _server = MisalioServer.Server.Create(url);
        await _server.StartAsync();
        // The variable is set only after StartAsync, so no test gets a URL before the server
        // listens on it.
        Environment.SetEnvironmentVariable("MISALIO_API_URL", url);
    }

    public Task DisposeAsync() => _server!.StopAsync();

    /// <summary>Runs the action with the app pointed at a gateway whose service is down: each request gets the gateway's error page.</summary>
    public static async Task<T> BehindBadGateway<T>(Func<Task<T>> action)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{Phone.FreePort()}");
        // Clearing the providers keeps the gateway's request logs out of the test output.
        builder.Logging.ClearProviders();
        var gateway = builder.Build();
        gateway.Run(context =>
        {
            context.Response.StatusCode = 502;
            context.Response.ContentType = "text/html";
            return context.Response.WriteAsync("<html><body><h1>502 Bad Gateway</h1></body></html>");
        });
        await gateway.StartAsync();
        // The previous URL is saved and restored in finally, so later tests reach the fixture's
        // server again even if the action throws.
        var server = Environment.GetEnvironmentVariable("MISALIO_API_URL");
        Environment.SetEnvironmentVariable("MISALIO_API_URL", gateway.Urls.Single());
        try
        {
            return await action();
        }
        finally
        {
            Environment.SetEnvironmentVariable("MISALIO_API_URL", server);
            await gateway.StopAsync();
        }
    }

    /// <summary>A new, empty data folder for the app, as on a new install.</summary>
    public static string NewInstall()
    {
        var folder = Path.Combine(Path.GetTempPath(), $"quaverex-{Guid.NewGuid():N}");
        // Resets the device statics as well, so a camera picture or alerts left by an earlier test
        // do not carry over.
        Android.Content.Context.DataDirectory = folder;
        Android.Hardware.Camera.Picture = null;
        Microsoft.Maui.Controls.Alert.Shown.Clear();
        return folder;
    }
}
