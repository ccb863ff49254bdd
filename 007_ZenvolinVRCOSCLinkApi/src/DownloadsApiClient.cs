#nullable enable
#pragma warning disable CS0108 // Hides inherited member

namespace Zenvolin.VRC.OSCLink.Api
{
    [System.CodeDom.Compiler.GeneratedCode("Zenvolin.OpenApiClientGen", "1.0.0.0")]
    public sealed class DownloadsApiClient : Zenvolin.VRC.OSCLink.Api.IApiClient
    {
        private System.Net.Http.HttpClient _httpClient;

        public DownloadsApiClient(System.Net.Http.HttpClient http)
        {
            _httpClient = http;
        }

        /// <returns>The resulting file information</returns>
        /// <exception cref="System.Net.Http.HttpRequestException" />
        public async System.Threading.Tasks.Task<Zenvolin.VRC.OSCLink.Shared.DownloadInfo> WindowsInfoAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            var httpResponse_ = await _httpClient.GetAsync("/downloads/windows/info", System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            if (httpResponse_.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return await System.Net.Http.Json.HttpContentJsonExtensions.ReadFromJsonAsync<Zenvolin.VRC.OSCLink.Shared.DownloadInfo>(httpResponse_.Content, cancellationToken);
            }

            throw new ApiException(httpResponse_);
        }

        /// <see cref="WindowsAsync"/>
        public System.Uri WindowsHref
        {
            get { return CreateUri("/downloads/windows"); }
        }

        /// <returns>The resulting file contents, if any</returns>
        /// <exception cref="System.Net.Http.HttpRequestException" />
        public async System.Threading.Tasks.Task<System.IO.Stream> WindowsAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            var httpResponse_ = await _httpClient.GetAsync("/downloads/windows", System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            switch (httpResponse_.StatusCode)
            {
                case System.Net.HttpStatusCode.OK:
                {
                    return await httpResponse_.Content.ReadAsStreamAsync(cancellationToken);
                }
                case System.Net.HttpStatusCode.NotFound:
                {
                    throw await ApiException.CreateAsync<Zenvolin.VRC.OSCLink.Api.ProblemDetails>(httpResponse_, cancellationToken);
                }
                default:
                    throw new ApiException(httpResponse_);
            }
        }

        /// <returns>The resulting file information</returns>
        /// <exception cref="System.Net.Http.HttpRequestException" />
        public async System.Threading.Tasks.Task<Zenvolin.VRC.OSCLink.Shared.DownloadInfo> UnityInfoAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            var httpResponse_ = await _httpClient.GetAsync("/downloads/unity/info", System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            if (httpResponse_.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return await System.Net.Http.Json.HttpContentJsonExtensions.ReadFromJsonAsync<Zenvolin.VRC.OSCLink.Shared.DownloadInfo>(httpResponse_.Content, cancellationToken);
            }

            throw new ApiException(httpResponse_);
        }

        /// <see cref="UnityAsync"/>
        public System.Uri UnityHref
        {
            get { return CreateUri("/downloads/unity"); }
        }

        /// <returns>The resulting file contents, if any</returns>
        /// <exception cref="System.Net.Http.HttpRequestException" />
        public async System.Threading.Tasks.Task<System.IO.Stream> UnityAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            var httpResponse_ = await _httpClient.GetAsync("/downloads/unity", System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            switch (httpResponse_.StatusCode)
            {
                case System.Net.HttpStatusCode.OK:
                {
                    return await httpResponse_.Content.ReadAsStreamAsync(cancellationToken);
                }
                case System.Net.HttpStatusCode.NotFound:
                {
                    throw await ApiException.CreateAsync<Zenvolin.VRC.OSCLink.Api.ProblemDetails>(httpResponse_, cancellationToken);
                }
                default:
                    throw new ApiException(httpResponse_);
            }
        }

        private System.Uri CreateUri([System.Diagnostics.CodeAnalysis.StringSyntax("Uri")] string requestUri)
        {
            if (_httpClient.BaseAddress == null)
            {
                return new System.Uri(requestUri);
            }
            return new System.Uri(_httpClient.BaseAddress, requestUri);
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
