// Stand-in for the phone that runs QuaveRex: Android starts MainApplication and MainActivity, the
// window shows the app's page, and the user's commands (read on standard input) reach the screen.
// Commands: screen, tap <text>, type [<input>] <text>, scan <picture>, back, answer <button>, wait <ms>, quit.
using Android.OS;
using Device;

if (Environment.GetEnvironmentVariable("MISALIO_API_URL") == null)
{
    var url = $"http://127.0.0.1:{Phone.FreePort()}";
    await MisalioServer.Server.Create(url).StartAsync();
    Environment.SetEnvironmentVariable("MISALIO_API_URL", url);
}
Android.Content.Context.DataDirectory = Environment.GetEnvironmentVariable("QUAVEREX_DATA")
    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".quaverex");

var phone = await Looper.MainLooper.RunAsync(Phone.Start);
await phone.Settle();
Console.WriteLine(await Looper.MainLooper.RunAsync(phone.Screen));

while (Console.ReadLine() is { } line)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith('#'))
        continue;
    Console.WriteLine($"> {line}");
    var space = line.IndexOf(' ');
    var (command, argument) = space < 0 ? (line, "") : (line[..space], line[(space + 1)..].Trim());
    if (command == "quit")
    {
        await Looper.MainLooper.RunAsync(phone.Quit);
        break;
    }
    if (command == "wait")
    {
        await Task.Delay(int.TryParse(argument, out var ms) ? ms : 1000);
    }
    else if (command != "screen")
    {
        var error = await Looper.MainLooper.RunAsync(() => phone.Do(command, argument));
        if (error != null)
            Console.WriteLine($"! {error}");
        await phone.Settle(command == "scan" ? 1500 : 500);
    }
    Console.WriteLine(await Looper.MainLooper.RunAsync(phone.Screen));
    if (phone.Finished)
        break;
}
