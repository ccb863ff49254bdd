using Microsoft.AspNetCore.Components.WebView.Maui;

namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    /// <summary>
    /// Keeps the app's service collection, whose services the served components use.
    /// </summary>
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        => services.AddSingleton(new BlazorWebViewServices(services));
}
