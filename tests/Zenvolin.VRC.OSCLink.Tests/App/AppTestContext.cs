using Bunit;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Zenvolin.VRC.OSCLink.App;
using Zenvolin.VRC.OSCLink.App.Common;

namespace Zenvolin.VRC.OSCLink.Tests.App;

[CollectionDefinition("App", DisableParallelization = true)]
public class AppCollection;

/// <summary>
/// The app as MauiProgram builds it, with its own database, ports on 127.0.0.1 and OSCQuery off;
/// components get its services as the BlazorWebView hands them on. The state server address has no
/// server unless a test passes one.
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

        using var scope = App.Services.CreateScope();
        foreach (var startup in scope.ServiceProvider.GetServices<IStartupService>())
            startup.Run();
    }

    public Task InitializeAsync() => Task.CompletedTask;

    async Task IAsyncLifetime.DisposeAsync()
    {
        await DisposeAsync();
        await App.DisposeAsync();
    }
}
