// Stand-in for the platform part of the MAUI app, which on Windows is WinUI's: it builds the app,
// gives MAUI a dispatcher, creates the app's window with handlers whose MauiContext holds a
// per-window scope, puts stand-ins behind the Essentials the app uses (clipboard, file picker,
// share), and starts the window's BlazorWebView, which serves the app to a browser.
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui.Handlers;
using Zenvolin.VRC.OSCLink.App;
using MauiHost;

// "Open latest.log" starts Windows' explorer: the stand-in beside this program is found first.
Environment.SetEnvironmentVariable("PATH", AppContext.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
DispatcherProvider.SetCurrent(new HostDispatcherProvider());
SetDefault(typeof(Clipboard), new ConsoleClipboard());
SetDefault(typeof(FilePicker), new SettingFilePicker());
SetDefault(typeof(Share), new FolderShare());

var app = MauiProgram.CreateMauiApp();
var quit = new TaskCompletionSource();
using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, _ => quit.TrySetResult());
using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, _ => quit.TrySetResult());
var application = (Application)app.Services.GetRequiredService<IApplication>();
application.Handler = new HostApplicationHandler(quit) { };
application.Handler.SetMauiContext(new MauiContext(app.Services));

var windowScope = app.Services.CreateScope();
var windowContext = new MauiContext(windowScope.ServiceProvider);
var window = (Window)((IApplication)application).CreateWindow(new ActivationState(windowContext));
var windowHandler = new HostElementHandler<IWindow>();
windowHandler.SetMauiContext(windowContext);
window.Handler = windowHandler;

// The status badge in the title bar gets a handler too, so it finds its services; its text is
// printed, as nothing here draws it, and a line "tap" typed here taps it, as a click does.
if (window.TitleBar is TitleBar { TrailingContent: View badge })
{
    var badgeHandler = new HostViewHandler();
    badgeHandler.SetMauiContext(windowContext);
    badge.Handler = badgeHandler;
    var labels = new[] { "StatusLabel", "OutboundLabel", "InboundLabel" }.Select(badge.FindByName<Label>).ToArray();
    var shown = "";
    foreach (var label in labels)
    {
        label.PropertyChanged += async (_, _) =>
        {
            // The badge sets its labels one after another; the whole text is read once it is done.
            await Task.Delay(50);
            var text = labels[1].IsVisible ? $"{labels[0].Text} {labels[1].Text} ⇄ {labels[2].Text}" : labels[0].Text;
            if (Interlocked.Exchange(ref shown, text) != text)
                Console.WriteLine($"Status badge: {text}");
        };
    }
    var border = badge.FindByName<Border>("StatusBadge");
    var tap = border.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
    _ = Task.Run(() =>
    {
        while (Console.ReadLine() is { } line)
        {
            if (line.Trim() == "tap")
                tap.GetType().GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(tap, [border, null]);
        }
    });
}

var webView = (BlazorWebView)((ContentPage)window.Page!).Content;
var address = await webView.StartAsync(windowContext.Services);
Console.WriteLine($"OSCLink is served at {address}");

await quit.Task;
await webView.StopAsync();
windowScope.Dispose();
await app.DisposeAsync();

static void SetDefault(Type essential, object implementation)
    => essential.GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [implementation]);
