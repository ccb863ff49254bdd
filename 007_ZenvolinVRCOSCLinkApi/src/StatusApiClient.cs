#nullable enable
#pragma warning disable CS0108 // Hides inherited member

namespace Zenvolin.VRC.OSCLink.Api
{
    [System.CodeDom.Compiler.GeneratedCode("Zenvolin.OpenApiClientGen", "1.0.0.0")]
    public sealed class StatusApiClient : Zenvolin.VRC.OSCLink.Api.IApiClient
    {
        private System.Net.Http.HttpClient _httpClient;

        public StatusApiClient(System.Net.Http.HttpClient http)
        {
            _httpClient = http;
        }

        /// <returns>The resulting value</returns>
        /// <exception cref="System.Net.Http.HttpRequestException" />
        public async System.Threading.Tasks.Task<int> ApiVersionAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            var httpResponse_ = await _httpClient.GetAsync("/api/status/ApiVersion", System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            if (httpResponse_.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return await System.Net.Http.Json.HttpContentJsonExtensions.ReadFromJsonAsync<int>(httpResponse_.Content, cancellationToken);
            }

            throw new ApiException(httpResponse_);
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
