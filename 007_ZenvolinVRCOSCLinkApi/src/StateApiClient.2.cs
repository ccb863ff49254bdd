/*
 * Reads and writes per-session state and menu data on paths keyed by the session id. State and
 * menu each have a GET and a PUT. A non-success status throws HttpRequestException, either through
 * EnsureSuccessStatusCode or inside GetFromJsonAsync.
 */
using System.Net;
using System.Net.Http.Json;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Api;

public class StateApiClient : BaseApiClient
{
    public StateApiClient(HttpClient http) : base(http)
    {
    }

    public async Task<StateModel?> GetStateAsync(string sessionId, CancellationToken cancellationToken = default)
    {
        // StateModel turns the property values into CLR values itself when it is read.
        return await Http.GetFromJsonAsync<StateModel>($"api/states/{sessionId}", cancellationToken);
    }

    public async Task UpdateStateAsync(string sessionId, StateUpdateModel model, CancellationToken cancellationToken = default)
    {
        var res = await Http.PutAsJsonAsync($"api/states/{sessionId}", model, cancellationToken);
        res.EnsureSuccessStatusCode();
    }

    public async Task<MenuDescriptor?> GetMenuAsync(string sessionId, CancellationToken cancellationToken = default)
    {
        var response = await Http.GetAsync($"api/states/{sessionId}/menu", cancellationToken);
        response.EnsureSuccessStatusCode();

        // Only 2xx codes get past EnsureSuccessStatusCode. A 200 yields the parsed menu and a 204
        // yields null, meaning the session has no menu. Any other 2xx, such as 201, throws.
        return response.StatusCode switch
        {
            HttpStatusCode.OK => await response.Content.ReadFromJsonAsync<MenuDescriptor>(cancellationToken),
            HttpStatusCode.NoContent => null,
            _ => throw new NotSupportedException($"Status code {response.StatusCode} was unexpected"),
        };
    }

    /// <summary>
    /// A null menu is sent as a JSON null body.
    /// </summary>
    public async Task UploadMenuAsync(string sessionId, MenuDescriptor? menu, CancellationToken cancellationToken = default)
    {
        var response = await Http.PutAsJsonAsync($"api/states/{sessionId}/menu", menu, cancellationToken);
        response.EnsureSuccessStatusCode();
    }
}
