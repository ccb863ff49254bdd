/*
 * Builds download links and fetches download metadata for a Windows and a Unity package. The link
 * methods only join strings, while the info methods send a GET and parse the JSON body into
 * DownloadInfo.
 */
using System.Net.Http.Json;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Api;

public class DownloadsApiClient : BaseApiClient
{
    public DownloadsApiClient(HttpClient http) : base(http)
    {
    }

    /// <summary>
    /// When BaseAddress is null, the result is the bare relative path "downloads/windows".
    /// </summary>
    public string WindowsLink() => Http.BaseAddress?.ToString() + "downloads/windows";

    public async Task<DownloadInfo> GetWindowsInfoAsync(CancellationToken cancellationToken = default) =>
        await Http.GetFromJsonAsync<DownloadInfo>("/downloads/windows/info", cancellationToken);

    public string UnityLink() => Http.BaseAddress?.ToString() + "downloads/unity";

    public async Task<DownloadInfo> GetUnityInfoAsync(CancellationToken cancellationToken = default) =>
        await Http.GetFromJsonAsync<DownloadInfo>("/downloads/unity/info", cancellationToken);
}
