/*
 * Registers the library's services in one call: options, browser local and session storage, an
 * HtmlRenderer, the storage wrappers, the API client types, and the "Server" configuration
 * section. An optional callback then adjusts a RazorLibServiceConfig. Its Apply call turns the
 * settings it collected into configured options.
 */
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.DependencyInjection.Extensions;
using Zenvolin.DependencyInjection.Extensions.Builders;
using Zenvolin.VRC.OSCLink.Api;
using Zenvolin.VRC.OSCLink.Razor.Services;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddRazorLibServices(this IServiceCollection services, IConfiguration config, Action<IRazorLibServiceConfig>? configure = null)
    {
        services.AddOptions();
        services.AddBlazoredLocalStorage();
        services.AddBlazoredSessionStorage();

        services.AddScoped<HtmlRenderer>();
        services.AddScoped<LocalStorage>();
        services.AddScoped<SessionStorage>();

        services.AddApiClients();

        services.Configure<ServerConfiguration>(config.GetSection("Server"));

        var sc = new RazorLibServiceConfig(services);
        configure?.Invoke(sc);
        // Apply must run after the callback so that ShowTopRow holds whatever the callback set.
        sc.Apply();

        return services;
    }

    private static void AddApiClients(this IServiceCollection services)
        => typeof(BaseApiClient).Assembly.GetTypes().FindServices()
                   .WithImplementation<BaseApiClient>()
                   .AddAsScoped(services);

    private class RazorLibServiceConfig(IServiceCollection services) : IRazorLibServiceConfig
    {
        public bool ShowTopRow { get; set; }

        public IRazorLibServiceConfig UseSectionRenderer<T>() where T : ComponentBase
        {
            // Unlike ShowTopRow, this is configured immediately when the callback calls it, not at
            // Apply.
            services.Configure<SectionsProviderOptions>(x => x.ComponentType = typeof(T));
            return this;
        }

        public void Apply()
        {
            services.Configure<LayoutOptions>(x =>
            {
                x.ShowTopRow = ShowTopRow;
            });
        }
    }
}
