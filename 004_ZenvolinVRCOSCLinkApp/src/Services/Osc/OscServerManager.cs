namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.DependencyInjection.Extensions.Attributes;

[Singleton]
public class OscServerManager(IServiceScopeFactory scopeFactory)
    : IAsyncDisposable
{
    public event Action? Toggled;

    [MemberNotNullWhen(true, nameof(Server))]
    public bool IsRunning => Server is not null;
    public OscServer? Server { get; private set; }

    private AsyncServiceScope? scope;

    public async Task StartAsync()
    {
        // Kill anything that's already running
        await this.StopAsync();

        // Create a new service scope for the server
        this.scope = scopeFactory.CreateAsyncScope();
        // Resolved inside the new scope, so each start gets fresh scoped sender, receiver and
        // discovery services.
        this.Server = this.scope.Value.ServiceProvider.GetRequiredService<OscServer>();

        // Start the server; one that fails to start is stopped again
        try
        {
            await this.Server.StartAsync();
        }
        catch
        {
            await this.StopAsync();
            throw;
        }

        // Toggle event
        this.Toggled?.Invoke();
    }

    public async Task StopAsync()
    {
        // Toggled fires even when nothing was running.
        if (this.scope.HasValue)
        {
            // Cleared first so IsRunning is false while the scope tears down.
            this.Server = null;

            // Dispose of the scope, and with it, the server and its dependencies
            await this.scope.Value.DisposeAsync();
        }

        // Toggle event
        this.Toggled?.Invoke();
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync();
    }
}
