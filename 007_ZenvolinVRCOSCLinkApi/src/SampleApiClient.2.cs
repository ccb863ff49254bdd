/*
 * Fetches a sample MenuDescriptor by GET and parses its JSON body; it needs no session id.
 */
using System.Net.Http.Json;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Api;

public class SampleApiClient : BaseApiClient
{
    public SampleApiClient(HttpClient http) : base(http)
    {
    }

    public async Task<MenuDescriptor?> SampleMenuAsync(CancellationToken cancellationToken = default) =>
        await Http.GetFromJsonAsync<MenuDescriptor>("api/samples/menu", cancellationToken);
}
