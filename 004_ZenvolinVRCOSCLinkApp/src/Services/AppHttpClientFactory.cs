/*
 * Builds HttpClient instances for dependency injection, each aimed at the server address read from
 * the options snapshot when Create runs.
 */
using Microsoft.Extensions.Options;
using Zenvolin.DependencyInjection.Extensions;
using Zenvolin.VRC.OSCLink.Razor;

namespace Zenvolin.VRC.OSCLink.App.Services;

public class AppHttpClientFactory : IServiceFactory<HttpClient>
{
    private IOptionsSnapshot<ServerConfiguration> config;

    public AppHttpClientFactory(IOptionsSnapshot<ServerConfiguration> config) {
        this.config = config;
    }

    /// <summary>
    /// Each call returns a new client, and an address that is not an absolute URI makes the Uri
    /// constructor throw.
    /// </summary>
    public HttpClient Create() {
        return new HttpClient {
            BaseAddress = new Uri(config.Value.ServerAddress)
        };
    }
}
