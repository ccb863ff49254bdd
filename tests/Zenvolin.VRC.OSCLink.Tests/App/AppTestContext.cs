using Bunit;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Zenvolin.VRC.OSCLink.App;

namespace Zenvolin.VRC.OSCLink.Tests.App;

[CollectionDefinition("App", DisableParallelization = true)]
public class AppCollection;

/// <summary>
/// The app as MauiProgram builds it, with its own database, ports on 127.0.0.1 and OSCQuery off;
/// components get its services as the BlazorWebView hands them on. The state server address has no
/// server unless a test passes one. The app's startup services (the database migration) have run,
/// as Routes runs them.
/// </summary>
[Collection("App")]
public abstract class AppTestContext : BunitContext, IAsyncLifetime
{
    protected readonly MauiApp App;
    protected readonly int SendPort = TestNetwork.FreePort();
    protected readonly int ReceivePort = TestNetwork.FreePort();

    protected AppTestContext(string? serverAddress = null)
    {
        Environment.SetEnvironmentVariable("OSCLINK_Server__ServerAddress", serverAddress ?? $"http://127.0.0.1:{TestNetwork.FreePort()}/");
        Environment.SetEnvironmentVariable("OSCLINK_ConnectionStrings__Default", $"Data Source={Path.Join(TestEnvironment.Folder, $"{Guid.NewGuid():N}.db")}");
        Environment.SetEnvironmentVariable("OSCLINK_Osc__SendPort", SendPort.ToString());
        Environment.SetEnvironmentVariable("OSCLINK_Osc__ReceivePort", ReceivePort.ToString());
        Environment.SetEnvironmentVariable("OSCLINK_Osc__OscQuery__Enabled", "false");
        App = MauiProgram.CreateMauiApp();
        BlazorWebViewServices.AddTo(Services, App.Services);
        JSInterop.Mode = JSRuntimeMode.Loose;

        var startup = App.Services.GetRequiredService(typeof(MauiProgram).Assembly.GetType("Zenvolin.VRC.OSCLink.App.Services.StartupServiceRunner")!);
        ((Task)startup.GetType().GetMethod("RunAsync")!.Invoke(startup, [])!).GetAwaiter().GetResult();
    }

    public Task InitializeAsync() => Task.CompletedTask;

    async Task IAsyncLifetime.DisposeAsync()
    {
        await DisposeAsync();
        await App.DisposeAsync();
    }
}
