#nullable enable
#pragma warning disable CS0108 // Hides inherited member

namespace Zenvolin.VRC.OSCLink.Api
{
    [System.CodeDom.Compiler.GeneratedCode("Zenvolin.OpenApiClientGen", "1.0.0.0")]
    public sealed class SampleApiClient : Zenvolin.VRC.OSCLink.Api.IApiClient
    {
        private System.Net.Http.HttpClient _httpClient;

        public SampleApiClient(System.Net.Http.HttpClient http)
        {
            _httpClient = http;
        }

        /// <returns>The resulting model</returns>
        /// <exception cref="System.Net.Http.HttpRequestException" />
        public async System.Threading.Tasks.Task<Zenvolin.VRC.OSCLink.Unity.MenuDescriptor> SampleMenuAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            var httpResponse_ = await _httpClient.GetAsync("/api/samples/menu", System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            if (httpResponse_.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return await System.Net.Http.Json.HttpContentJsonExtensions.ReadFromJsonAsync<Zenvolin.VRC.OSCLink.Unity.MenuDescriptor>(httpResponse_.Content, cancellationToken);
            }

            throw new ApiException(httpResponse_);
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
