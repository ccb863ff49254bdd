/*
 * Asks the service for its API version, reading the response body as a JSON integer.
 */
using System.Net.Http.Json;

namespace Zenvolin.VRC.OSCLink.Api;

public class StatusApiClient : BaseApiClient
{
    public StatusApiClient(HttpClient http) : base(http)
    {
    }

    public async Task<int> ApiVersion(CancellationToken cancellationToken = default) =>
        await Http.GetFromJsonAsync<int>("api/status/ApiVersion", cancellationToken);
}
