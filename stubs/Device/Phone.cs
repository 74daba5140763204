// Stand-in for the phone: what its screen shows, as text, and what the user does on it.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Android.Hardware;
using Android.Runtime;
using Android.Widget;
using CameraView.Droid;
using Microsoft.Maui.Controls;
using Misalio.Views;
using Utils;
using Widgets.Maui.Controls;
using AView = Android.Views.View;

namespace Device;

public sealed class Phone
{
    readonly QuaveRex.MainActivity _activity;
    readonly List<(string name, Action tap)> _tappables = new();
    readonly List<(string name, Action<string> type, Action focus)> _inputs = new();
    Action<string>? _typeTarget;
    Microsoft.Maui.Controls.WebView? _webView;
    int _openedBefore;

    Phone(QuaveRex.MainActivity activity)
    {
        _activity = activity;
    }

    /// <summary>Android starts the app: its application, then its main activity; then the screen settles.</summary>
    public static async Task<Phone> StartAsync()
    {
        var phone = await Android.OS.Looper.MainLooper.RunAsync(Start);
        await phone.Settle();
        return phone;
    }

    static Phone Start()
    {
        Microsoft.Maui.Controls.WebView.Site = new Uri(Environment.GetEnvironmentVariable("MISALIO_API_URL")!);
        new QuaveRex.MainApplication(0, JniHandleOwnership.DoNotTransfer).OnCreate();
        var activity = new QuaveRex.MainActivity();
        activity.PerformCreate(null);
        return new Phone(activity);
    }

    public static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public bool Finished => _activity.IsFinishing;

    Microsoft.Maui.Controls.Window Window => _activity.MauiWindow!;

    /// <summary>Waits until the screen has caught up with the last action and nothing is loading.</summary>
    async Task Settle(int milliseconds = 500)
    {
        await Task.Delay(milliseconds);
        for (int i = 0; i < 60 && await Android.OS.Looper.MainLooper.RunAsync(() => Alert.Shown.Count == 0 && Screen().Contains("(loading)")); i++)
            await Task.Delay(250);
    }

    public Task<string> ScreenAsync() => Android.OS.Looper.MainLooper.RunAsync(Screen);

    /// <summary>Does one command of the user, as typed, then hands back the screen (after an error line when it failed).</summary>
    public async Task<string> CommandAsync(string line)
    {
        var space = line.IndexOf(' ');
        var (command, argument) = space < 0 ? (line, "") : (line[..space], line[(space + 1)..].Trim());
        string? error = null;
        if (command == "quit")
            await Android.OS.Looper.MainLooper.RunAsync(Quit);
        else if (command == "wait")
            await Task.Delay(int.TryParse(argument, out var ms) ? ms : 1000);
        else if (command != "screen")
        {
            lock (Android.Content.Context.StartedActivities)
                _openedBefore = Android.Content.Context.StartedActivities.Count;
            error = await Android.OS.Looper.MainLooper.RunAsync(() => Do(command, argument));
            await Settle(command is "scan" or "go" ? 1500 : 500);
        }
        var screen = await ScreenAsync();
        return error == null ? screen : $"! {error}\n{screen}";
    }

    string Screen()
    {
        _tappables.Clear();
        _inputs.Clear();
        _webView = null;
        var screen = new StringBuilder();
        screen.AppendLine($"== {Window.Page?.GetType().Name} ==");
        if (Window.Page != null)
            Walk(Window.Page, screen);
        if (AView.SoftKeyboardHeight > 0)
            screen.AppendLine("(soft keyboard)");
        if (Alert.Shown.Count > 0)
        {
            _tappables.Clear();
            _inputs.Clear();
            _webView = null;
        }
        foreach (var alert in Alert.Shown.ToList())
        {
            screen.AppendLine($"-- alert: {alert.Title} --");
            screen.AppendLine(alert.Message);
            if (alert.HasInput)
                Input(screen, alert.Title, alert.Text, text => alert.Text = text, () => { });
            screen.AppendLine(string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"<{b}>")));
        }
        lock (Android.Content.Context.StartedActivities)
            foreach (var intent in Android.Content.Context.StartedActivities.Skip(_openedBefore))
                screen.AppendLine($"(opened {intent.Data})");
        return screen.ToString().TrimEnd();
    }

    void Tappable(StringBuilder screen, string name, Action tap)
    {
        if (_tappables.Count(t => t.name == name || t.name.StartsWith(name + " #")) is var same and > 0)
            name += $" #{same + 1}";
        _tappables.Add((name, tap));
        screen.AppendLine($"[{name}]");
    }

    void Input(StringBuilder screen, string name, string? text, Action<string> type, Action focus)
    {
        if (_inputs.Count(i => i.name == name || i.name.StartsWith(name + " #")) is var same and > 0)
            name += $" #{same + 1}";
        _inputs.Add((name, type, focus));
        screen.AppendLine($"[{name}: {text}]");
    }

    /// <summary>The visible texts (or image names) inside the element.</summary>
    static IEnumerable<string> TextsOf(Element element) => element switch
    {
        VisualElement { IsVisible: false } => [],
        Label { Text: { Length: > 0 } text } => [text],
        Image image when image.GetValue(ImageUtils.ResourceProperty) is string resource => [resource],
        _ => element.LogicalChildren.SelectMany(TextsOf),
    };

    static bool Enabled(Element? element) => element == null || (element is not VisualElement { IsEnabled: false } && Enabled(element.Parent));

    void Walk(Element element, StringBuilder screen)
    {
        if (element is VisualElement { IsVisible: false })
            return;
        switch (element)
        {
            case WidgetsHostControl { Handler.PlatformView: AView view }:
                WalkAndroid(view, screen);
                return;
            case CheckboxImage checkbox:
                Tappable(screen, $"{(checkbox.IsChecked ? "x" : " ")}] [{checkbox.Text}", () => checkbox.IsChecked = !checkbox.IsChecked);
                return;
            case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is { Count: > 0 } taps:
                var enabled = Enabled(view);
                var texts = TextsOf(view).ToList();
                Tappable(screen, (texts.Count > 0 ? string.Join(" / ", texts) : view.GetType().Name) + (enabled ? "" : " (disabled)"), () =>
                {
                    if (enabled)
                        taps.ForEach(tap => tap.SendTapped(view));
                });
                return;
            case Label { Text: { Length: > 0 } text }:
                screen.AppendLine(text);
                break;
            case Entry entry:
                Input(screen, entry.Placeholder ?? "input", entry.IsPassword && entry.Text != null ? new string('*', entry.Text.Length) : entry.Text,
                    text => entry.Text = text, () => { });
                break;
            case Picker picker:
                Input(screen, picker.Title ?? "picker", picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "",
                    text => picker.SelectedIndex = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => i.Equals(text, StringComparison.OrdinalIgnoreCase)) ?? text), () => { });
                screen.AppendLine($"  ({string.Join(" | ", picker.Items)})");
                break;
            case Microsoft.Maui.Controls.WebView { Address: { } address } webView:
                _webView = webView;
                screen.AppendLine(address == "about:blank" ? "(web page)" : $"(web page {address})");
                if (webView.IsLoading)
                    screen.AppendLine("(loading)");
                foreach (var line in TextOfHtml(webView.Html ?? ""))
                    screen.AppendLine(line);
                break;
            case Loading or ActivityIndicator { IsRunning: true }:
                screen.AppendLine("(loading)");
                return;
        }
        foreach (var child in element.LogicalChildren)
            Walk(child, screen);
    }

    void WalkAndroid(AView view, StringBuilder screen, int left = 0, int top = 0)
    {
        if (view.Visibility != Android.Views.ViewStates.Visible)
            return;
        (left, top) = (left + view.Left, top + view.Top);
        switch (view)
        {
            case CameraScannerView:
                screen.AppendLine(Camera.TorchLit ? "(camera, torch on)" : "(camera)");
                break;
            case EditText edit:
                Input(screen, edit.Hint ?? "input", edit.Text, text => edit.Text = text, () => edit.RequestFocus());
                break;
            case Button button:
                var name = button.Text is { Length: > 0 } caption ? caption : $"icon {_tappables.Count(t => t.name.StartsWith("icon ")) + 1} at {left},{top}";
                Tappable(screen, name, () => button.PerformClick());
                break;
            case TextView { Text: { Length: > 0 } text }:
                screen.AppendLine(text == "LOADING" ? "(loading)" : text);
                break;
            case Android.Views.ViewGroup group:
                if (group.Clickable)
                    Tappable(screen, $"area at {left},{top}", () => group.PerformClick());
                for (int i = 0; i < group.ChildCount; i++)
                    WalkAndroid(group.GetChildAt(i), screen, left, top);
                break;
        }
    }

    /// <summary>The lines of text that a web page shows.</summary>
    static IEnumerable<string> TextOfHtml(string html)
    {
        html = Regex.Replace(html, @"<(head|script|style)\b[\s\S]*?</\1>", "", RegexOptions.IgnoreCase);
        html = Regex.Replace(Regex.Replace(html, @"<(br|/?(p|div|h\d|li|tr))\b[^>]*>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", "");
        return html.Split('\n').Select(line => Regex.Replace(WebUtility.HtmlDecode(line), @"\s+", " ").Trim()).Where(line => line.Length > 0);
    }

    /// <summary>The error text when the page holds nothing by that name; while an alert shows, the page under it takes nothing.</summary>
    static string NotFound(string error) => Alert.Shown.Count > 0 ? $"{error} while the alert is open" : error;

    /// <summary>Does one command of the user; an error text when it could not be done.</summary>
    string? Do(string command, string argument)
    {
        Screen();
        switch (command)
        {
            case "tap":
                if (Find(_tappables, t => t.name, argument) is { } tappable)
                {
                    tappable.tap();
                    return null;
                }
                if (Find(_inputs, i => i.name, argument) is { } input)
                {
                    input.focus();
                    _typeTarget = input.type;
                    return null;
                }
                return NotFound($"nothing to tap named {argument}");
            case "type":
                var target = Alert.Shown.Count > 0 ? null : _typeTarget;
                if (argument.StartsWith('[') && argument.IndexOf(']') is var end and > 0)
                {
                    target = Find(_inputs, i => i.name, argument[1..end])?.type;
                    if (target == null)
                        return NotFound($"no input named {argument[1..end]}");
                    argument = argument[(end + 1)..].Trim();
                }
                target ??= _inputs.Count > 0 ? _inputs[^1].type : null;
                if (target == null)
                    return NotFound("no input to type into");
                target(argument);
                return null;
            case "scan":
                var picture = Path.GetFullPath(argument);
                if (!File.Exists(picture))
                    return $"no picture {picture}";
                Camera.Picture = picture;
                return null;
            case "back":
                if (Alert.Shown.LastOrDefault() is { } shown)
                    shown.Answer(false);
                else if (Window.Page?.SendBackButtonPressed() != true)
                    _activity.FinishAffinity();
                return null;
            case "answer":
                if (Alert.Shown.LastOrDefault() is not { } alert)
                    return "no alert";
                if (!argument.Equals(alert.Accept, StringComparison.OrdinalIgnoreCase) && !argument.Equals(alert.Cancel, StringComparison.OrdinalIgnoreCase))
                    return $"the alert has no button {argument}";
                alert.Answer(argument.Equals(alert.Accept, StringComparison.OrdinalIgnoreCase));
                return null;
            case "go":
                if (_webView == null)
                    return NotFound("no web page");
                return _webView.GoTo(argument) ? null : $"no address {argument}";
            case "push":
                var data = new Dictionary<string, string>();
                foreach (var pair in argument.Split(';').Select(p => p.Split('=', 2)))
                {
                    if (pair.Length < 2)
                        return $"not a key=value pair: {pair[0]}";
                    data[pair[0].Trim()] = pair[1].Trim();
                }
                AK.Droid.FirebasePushNotifications.Open(data);
                return null;
            case "deny":
                Android.Content.Context.DeniedPermissions.Add($"android.permission.{argument.ToUpperInvariant()}");
                return null;
            case "allow":
                Android.Content.Context.DeniedPermissions.Remove($"android.permission.{argument.ToUpperInvariant()}");
                return null;
            default:
                return $"unknown command {command}";
        }
    }

    /// <summary>The last item of that name, else the last whose name holds it.</summary>
    static T? Find<T>(List<T> items, Func<T, string> nameOf, string name) where T : struct =>
        items.Where(i => nameOf(i).Equals(name, StringComparison.OrdinalIgnoreCase)).Select(i => (T?)i).LastOrDefault()
        ?? items.Where(i => nameOf(i).Contains(name, StringComparison.OrdinalIgnoreCase)).Select(i => (T?)i).LastOrDefault();

    void Quit()
    {
        Window.SendStopped();
        Window.SendDestroying();
        _activity.FinishAffinity();
    }
}
