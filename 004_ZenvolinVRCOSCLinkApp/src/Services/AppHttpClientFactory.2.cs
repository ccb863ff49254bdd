/*
 * Builds HttpClient instances whose base address is the configured server address, read when each
 * client is created.
 */
using Microsoft.Extensions.Options;
using Zenvolin.DependencyInjection.Extensions;
using Zenvolin.VRC.OSCLink.Razor;

namespace Zenvolin.VRC.OSCLink.App.Services;

public class AppHttpClientFactory(IOptionsSnapshot<ServerConfiguration> config)
    : IServiceFactory<HttpClient>
{
    public HttpClient Create()
    {
        // The address must be absolute, since the Uri constructor throws on a relative or
        // malformed string.
        return new HttpClient
        {
            BaseAddress = new Uri(config.Value.ServerAddress)
        };
    }
}
