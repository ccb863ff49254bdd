/*
 * Startup task that starts the OSC server through the singleton manager, but only when the current
 * OSC configuration has auto-start enabled.
 */
namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

using Microsoft.Extensions.Options;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.VRC.OSCLink.App.Common;

[Transient(AsInterfaces = true)]
public class OscAutoStartService(IOptionsSnapshot<OscConfiguration> config, OscServerManager osc)
    : IAsyncStartupService
{
    public async Task RunAsync()
    {
        if (!config.Value.AutoStart)
            return;

        await osc.StartAsync();
    }
}
