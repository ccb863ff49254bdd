/*
 * Tests the typed clients for the state and downloads APIs without a network. A private
 * HttpMessageHandler looks up each request's absolute path in a table of status codes and JSON
 * bodies. A path that is not in the table gets a 404 with a problem-style body.
 */
using System.Net;
using System.Text;
using Zenvolin.VRC.OSCLink.Api;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Tests.Data;

public class ApiClientTests
{
    /// <summary>
    /// A small server in the test: it answers each path with a status and a JSON body.
    /// </summary>
    private sealed class Server(Dictionary<string, (HttpStatusCode, string?)> routes) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Only the absolute path is matched, so the HTTP method and any query string are
            // ignored.
            var (status, body) = routes.GetValueOrDefault(request.RequestUri!.AbsolutePath, (HttpStatusCode.NotFound, """{"title":"Not Found","status":404}"""));
            // A null body in the table gives a response with no content.
            return Task.FromResult(new HttpResponseMessage(status)
            {
                Content = body is null ? null : new StringContent(body, Encoding.UTF8, "application/json"),
            });
        }
    }

    /// <summary>
    /// Only the path reaches the handler, so the loopback host and port in BaseAddress never
    /// matter.
    /// </summary>
    private static HttpClient Http(Dictionary<string, (HttpStatusCode, string?)> routes)
        => new(new Server(routes)) { BaseAddress = new Uri("http://127.0.0.1:5123/") };

    [Fact]
    public async Task StateApi_ReadsStateAndMenu_AndANoContentMenuIsNull()
    {
        var client = new StateApiClient(Http(new()
        {
            ["/api/states/s1"] = (HttpStatusCode.OK, """{"avatarName":"A","properties":{"/avatar/parameters/Size":{"description":null,"oscType":"f","access":3,"value":[0.5]}}}"""),
            ["/api/states/s1/menu"] = (HttpStatusCode.NoContent, null),
            ["/api/states/s2/menu"] = (HttpStatusCode.OK, """{"version":"1.1","menus":[{"id":"root","controls":[{"name":"Hat","type":1,"parameter":"Hat"}]}]}"""),
        }));

        var state = await client.GetStateAsync("s1");
        // The JSON number 0.5 comes out as 0.5f, because the property's oscType is "f".
        Assert.Equal([0.5f], state!.Properties["/avatar/parameters/Size"].Value);
        // A 204 No Content menu response gives null instead of an error.
        Assert.Null(await client.GetMenuAsync("s1"));
        Assert.Equal("Hat", (await client.GetMenuAsync("s2"))!.Menus![0].Controls![0].Parameter);
    }

    [Fact]
    public async Task UnknownSession_GivesNotFoundError()
    {
        // With an empty table, every path returns 404.
        var client = new StateApiClient(Http([]));

        var error = await Assert.ThrowsAsync<HttpRequestException>(() => client.GetStateAsync("missing"));
        // Both the read and the update surface the 404 as the exception's StatusCode.
        Assert.Equal(HttpStatusCode.NotFound, error.StatusCode);
        error = await Assert.ThrowsAsync<HttpRequestException>(() => client.UpdateStateAsync("missing", new StateUpdateModel()));
        Assert.Equal(HttpStatusCode.NotFound, error.StatusCode);
    }

    [Fact]
    public async Task Downloads_ReadsTheWindowsPackageInfo()
    {
        var client = new DownloadsApiClient(Http(new()
        {
            ["/downloads/windows/info"] = (HttpStatusCode.OK, """{"exists":true,"url":"downloads/windows","name":"update.zip","size":12,"version":"1.2.3","build":"abcdef0"}"""),
        }));

        var info = await client.GetWindowsInfoAsync();
        // The string "1.2.3" is parsed into a Version. The build field is not checked.
        Assert.Equal(new Version(1, 2, 3), info.Version);
        Assert.Equal(12, info.Size);
    }
}
