#nullable enable
#pragma warning disable CS0108 // Hides inherited member

namespace Zenvolin.VRC.OSCLink.Api
{
    [System.CodeDom.Compiler.GeneratedCode("Zenvolin.OpenApiClientGen", "1.0.0.0")]
    public sealed class StateApiClient : Zenvolin.VRC.OSCLink.Api.IApiClient
    {
        private System.Net.Http.HttpClient _httpClient;

        public StateApiClient(System.Net.Http.HttpClient http)
        {
            _httpClient = http;
        }

        /// <exception cref="System.Net.Http.HttpRequestException" />
        public async System.Threading.Tasks.Task<Zenvolin.VRC.OSCLink.Shared.StateModel> GetStateAsync(string sessionId, System.Threading.CancellationToken cancellationToken = default)
        {
            var httpResponse_ = await _httpClient.GetAsync("/api/states/" + sessionId, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            switch (httpResponse_.StatusCode)
            {
                case System.Net.HttpStatusCode.OK:
                {
                    return await System.Net.Http.Json.HttpContentJsonExtensions.ReadFromJsonAsync<Zenvolin.VRC.OSCLink.Shared.StateModel>(httpResponse_.Content, cancellationToken);
                }
                case System.Net.HttpStatusCode.NotFound:
                {
                    throw await ApiException.CreateAsync<Zenvolin.VRC.OSCLink.Api.ProblemDetails>(httpResponse_, cancellationToken);
                }
                default:
                    throw new ApiException(httpResponse_);
            }
        }

        /// <exception cref="System.Net.Http.HttpRequestException" />
        public async System.Threading.Tasks.Task UpdateStateAsync(string sessionId, Zenvolin.VRC.OSCLink.Shared.StateUpdateModel body, System.Threading.CancellationToken cancellationToken = default)
        {
            var httpResponse_ = await System.Net.Http.Json.HttpClientJsonExtensions.PutAsJsonAsync(_httpClient, "/api/states/" + sessionId, body, cancellationToken);

            switch (httpResponse_.StatusCode)
            {
                case System.Net.HttpStatusCode.OK:
                {
                    return;
                }
                case System.Net.HttpStatusCode.NotFound:
                {
                    throw await ApiException.CreateAsync<Zenvolin.VRC.OSCLink.Api.ProblemDetails>(httpResponse_, cancellationToken);
                }
                default:
                    throw new ApiException(httpResponse_);
            }
        }

        /// <returns>The resulting model</returns>
        /// <exception cref="System.Net.Http.HttpRequestException" />
        public async System.Threading.Tasks.Task<Zenvolin.VRC.OSCLink.Unity.MenuDescriptor> GetMenuAsync(string sessionId, System.Threading.CancellationToken cancellationToken = default)
        {
            var httpResponse_ = await _httpClient.GetAsync("/api/states/" + sessionId + "/menu", System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            switch (httpResponse_.StatusCode)
            {
                case System.Net.HttpStatusCode.OK:
                {
                    return await System.Net.Http.Json.HttpContentJsonExtensions.ReadFromJsonAsync<Zenvolin.VRC.OSCLink.Unity.MenuDescriptor>(httpResponse_.Content, cancellationToken);
                }
                case System.Net.HttpStatusCode.NoContent:
                {
                    // The session has no menu
                    return null!;
                }
                case System.Net.HttpStatusCode.NotFound:
                {
                    throw await ApiException.CreateAsync<Zenvolin.VRC.OSCLink.Api.ProblemDetails>(httpResponse_, cancellationToken);
                }
                default:
                    throw new ApiException(httpResponse_);
            }
        }

        /// <exception cref="System.Net.Http.HttpRequestException" />
        public async System.Threading.Tasks.Task UploadMenuAsync(string sessionId, Zenvolin.VRC.OSCLink.Unity.MenuDescriptor body, System.Threading.CancellationToken cancellationToken = default)
        {
            var httpResponse_ = await System.Net.Http.Json.HttpClientJsonExtensions.PutAsJsonAsync(_httpClient, "/api/states/" + sessionId + "/menu", body, cancellationToken);

            switch (httpResponse_.StatusCode)
            {
                case System.Net.HttpStatusCode.OK:
                {
                    return;
                }
                case System.Net.HttpStatusCode.NotFound:
                {
                    throw await ApiException.CreateAsync<Zenvolin.VRC.OSCLink.Api.ProblemDetails>(httpResponse_, cancellationToken);
                }
                default:
                    throw new ApiException(httpResponse_);
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
