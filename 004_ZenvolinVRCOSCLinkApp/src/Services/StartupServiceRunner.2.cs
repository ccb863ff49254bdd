/*
 * Runs the app's startup services once. It opens a fresh async scope and runs the synchronous
 * services in order. It then starts all async ones together and awaits them before the scope is
 * disposed.
 */
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.VRC.OSCLink.App.Common;

namespace Zenvolin.VRC.OSCLink.App.Services;

[Singleton]
internal class StartupServiceRunner
{
    private readonly IServiceProvider services;
    private int hasRun;

    public StartupServiceRunner(IServiceProvider services)
    {
        this.services = services;
    }

    public async Task RunAsync()
    {
        // Only the first caller swaps 0 to 1 and goes on. Later or concurrent callers return at
        // once, even while the first run is still in progress.
        if (Interlocked.CompareExchange(ref hasRun, 1, 0) == 1) return;

        await using var scope = services.CreateAsyncScope();
        var startupServices = scope.ServiceProvider.GetRequiredService<IEnumerable<IStartupService>>();
        var asyncStartupServices = scope.ServiceProvider.GetRequiredService<IEnumerable<IAsyncStartupService>>();
        foreach (var startupService in startupServices)
        {
            startupService.Run();
        }

        // WhenAll completes only after every async service has finished.
        await Task.WhenAll(asyncStartupServices.Select(x => x.RunAsync()));
    }
}
