/*
 * Starts the state server in-process on a free loopback port and points its downloads setting at a
 * new temporary folder. It also creates hub clients from the Razor library's services, aimed at
 * that address. Each client lives in its own service scope, and the scope is kept until the host
 * is disposed. Disposal closes every client scope first and then stops the server.
 */
using System.Net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Tests.Razor;

namespace Zenvolin.VRC.OSCLink.Tests.Outside;

/// <summary>
/// The state server stand-in, running in the test on 127.0.0.1, and hub clients of the Razor
/// library connected to it.
/// </summary>
public sealed class StateServerHost : IAsyncDisposable, IAsyncLifetime
{
    private readonly WebApplicationFactory<Program> _factory;
    private readonly List<AsyncServiceScope> _scopes = [];

    public StateServerHost()
    {
        var port = TestNetwork.FreePort();
        Address = $"http://127.0.0.1:{port}/";
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(x => x.UseSetting("StateServer:DownloadsFolder", DownloadsFolder));
        // Kestrel must be set up before StartServer so the server listens on real sockets at
        // Address, where both the hub clients and HttpClient can reach it.
        _factory.UseKestrel(options => options.Listen(IPAddress.Loopback, port));
        _factory.StartServer();
    }

    public string Address { get; }

    public string DownloadsFolder { get; } = Directory.CreateTempSubdirectory("oscl-downloads").FullName;

    public async Task<StateHubClient> ClientAsync()
    {
        var scope = RazorTestContext.AddLibraryServices(new ServiceCollection(), Address).BuildServiceProvider().CreateAsyncScope();
        _scopes.Add(scope);
        var client = scope.ServiceProvider.GetRequiredService<StateHubClient>();
        // The client is initialized before it is returned, so tests can call hub methods on it
        // straight away.
        await client.InitializeAsync();
        return client;
    }

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

    public async ValueTask DisposeAsync()
    {
        // Scopes are disposed while the server is still running, so the clients shut down before
        // the server stops.
        foreach (var scope in _scopes)
            await scope.DisposeAsync();
        await _factory.DisposeAsync();
    }
}
