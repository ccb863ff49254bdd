// Stand-in for the Blazored.SessionStorage package (not served here): only the members the Razor
// library calls, kept as JSON in the browser's sessionStorage through JS interop.
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Blazored.SessionStorage;

public interface ISessionStorageService
{
    ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default);
    ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default);
    ValueTask<T?> GetItemAsync<T>(string key, CancellationToken cancellationToken = default);
}

internal sealed class SessionStorageService(IJSRuntime js) : ISessionStorageService
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// The key is not checked here, whereas Blazored throws ArgumentNullException for a null or
    /// blank key and also raises Changing and Changed events, which this stub lacks.
    /// </summary>
    public ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default)
        => js.InvokeVoidAsync("sessionStorage.setItem", cancellationToken, key, JsonSerializer.Serialize(data, Options));

    public async ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default)
        => await js.InvokeAsync<string?>("sessionStorage.getItem", cancellationToken, key) is not null;

    public async ValueTask<T?> GetItemAsync<T>(string key, CancellationToken cancellationToken = default)
        => await js.InvokeAsync<string?>("sessionStorage.getItem", cancellationToken, key) is { } json
            ? JsonSerializer.Deserialize<T>(json, Options)
            : default;
}

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddBlazoredSessionStorage(this IServiceCollection services)
        => services.AddScoped<ISessionStorageService, SessionStorageService>();
}
