/*
 * Runs the registered startup services once per scope. All synchronous ones run in order first,
 * then every asynchronous one is started together and awaited as a group.
 */
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.Utilities.Atomic;
using Zenvolin.VRC.OSCLink.App.Common;

namespace Zenvolin.VRC.OSCLink.App.Services;

[Scoped]
internal class StartupServiceRunner
{
    private IServiceProvider services;
    private bool hasRun;

    public StartupServiceRunner(IServiceProvider services) {
        this.services = services;
    }

    public async Task RunAsync() {
        // When AtomicSet returns true, this call ends at once and does not wait for a run still in
        // progress.
        if(hasRun.AtomicSet())
            return;

        // Synchronous
        var syncServices = services.GetRequiredService<IEnumerable<IStartupService>>();
        var asyncServices = services.GetRequiredService<IEnumerable<IAsyncStartupService>>();
        foreach(var task in syncServices) {
            task.Run();
        }

        // Asynchronous
        await Task.WhenAll(asyncServices.Select(x => x.RunAsync()));
    }
}
