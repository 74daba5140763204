// Stand-in for the phone that runs QuaveRex: Android starts MainApplication and MainActivity, the
// window shows the app's page, and the user's commands (read on standard input) reach the screen.
// Commands: screen, tap <text>, type [<input>] <text>, scan <picture>, back, answer <button>, go <address>,
// push <key>=<value>; ..., deny <permission>, allow <permission>, wait <ms>, quit.
using Device;

if (Environment.GetEnvironmentVariable("MISALIO_API_URL") == null)
{
    var url = $"http://127.0.0.1:{Phone.FreePort()}";
    await MisalioServer.Server.Create(url).StartAsync();
    Environment.SetEnvironmentVariable("MISALIO_API_URL", url);
}
Android.Content.Context.DataDirectory = Environment.GetEnvironmentVariable("QUAVEREX_DATA")
    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".quaverex");

var phone = await Phone.StartAsync();
Console.WriteLine(await phone.ScreenAsync());
while (!phone.Finished && Console.ReadLine() is { } line)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith('#'))
        continue;
    Console.WriteLine($"> {line}");
    Console.WriteLine(await phone.CommandAsync(line));
}
