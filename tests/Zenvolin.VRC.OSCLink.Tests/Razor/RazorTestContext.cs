using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.DependencyInjection.Extensions;
using Zenvolin.VRC.OSCLink.Razor.Extensions;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Tests.Razor;

/// <summary>
/// The library's services as the app registers them; the state server address has no server, so
/// the hub client works offline (NullStateHub) with a session of its own.
/// </summary>
public abstract class RazorTestContext : BunitContext, IAsyncLifetime
{
    protected RazorTestContext()
    {
        AddLibraryServices(Services, $"http://127.0.0.1:{TestNetwork.FreePort()}/");
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    /// <summary>
    /// The library's services, with the state server at <paramref name="address"/>.
    /// </summary>
    public static IServiceCollection AddLibraryServices(IServiceCollection services, string address)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["Server:ServerAddress"] = address }).Build();
        services.AddLogging();
        services.AddRazorLibServices(config);
        services.RunServiceBuilders();
        return services.AddScoped(_ => new HttpClient { BaseAddress = new Uri(address) });
    }

    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>
    /// The hub client only disposes asynchronously, so the services are disposed that way.
    /// </summary>
    Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

    protected Task<StateHubClient> OfflineSessionAsync(params (string Parameter, string OscType, object Value)[] properties)
        => OfflineSessionAsync(Services, properties);

    /// <summary>
    /// The hub client of the services, owning a session of its own, with the given properties.
    /// </summary>
    public static async Task<StateHubClient> OfflineSessionAsync(IServiceProvider services, params (string Parameter, string OscType, object Value)[] properties)
    {
        var client = services.GetRequiredService<StateHubClient>();
        await client.InitializeAsync();
        await client.CreateSession();
        foreach (var (parameter, type, value) in properties)
            client.Session!.State.ApplyPropertyUpdate(new StatePropertyUpdateModel { Path = parameter.ParameterToAddress(), OscType = type, Value = [value] });
        return client;
    }
}
