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

// The status badge in the title bar gets a handler too, so it finds its services; its status is
// printed, as nothing here draws it.
if (window.TitleBar is TitleBar { TrailingContent: View badge })
{
    var badgeHandler = new HostViewHandler();
    badgeHandler.SetMauiContext(windowContext);
    badge.Handler = badgeHandler;
    badge.FindByName<Label>("StatusLabel").PropertyChanged += (sender, e) =>
    {
        if (e.PropertyName == nameof(Label.Text))
            Console.WriteLine($"Status badge: {((Label)sender!).Text}");
    };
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
