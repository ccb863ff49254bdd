/*
 * Registers the Razor library's services in one call: options, browser local and session storage
 * plus their wrapper services, a scoped HtmlRenderer, the IApiClient implementations, and the
 * Server configuration section. A RazorLibServiceConfig is then handed to the optional callback,
 * and Apply turns its settings into options registrations.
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

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

public static class ServiceCollectionExtensions
{
    extension(IServiceCollection services)
    {
        public IServiceCollection AddRazorLibServices(
            IConfiguration config,
            Action<IRazorLibServiceConfig>? configure = null)
        {
            services.AddOptions();

            // Local storage
            services.AddBlazoredLocalStorage();
            services.AddBlazoredSessionStorage();
            services.AddScoped<HtmlRenderer>();
            services.AddScoped<OSCLink.Razor.Services.LocalStorage>();
            services.AddScoped<OSCLink.Razor.Services.SessionStorage>();


            services.AddApiClients();

            services.Configure<ServerConfiguration>(config.GetSection("Server"));

            // The callback runs before Apply. Apply's options lambda reads ShowTopRow only when
            // the options are built, so the value set here is what the layout options receive.
            RazorLibServiceConfig cfg = new(services);
            configure?.Invoke(cfg);
            cfg.Apply();

            return services;
        }

        private void AddApiClients()
        {
            // Scans all types in the assembly that declares IApiClient and registers the ones the
            // filters keep as scoped services.
            typeof(IApiClient).Assembly.GetTypes()
                .FindServices()
                .WithImplementation<IApiClient>()
                .AddAsScoped(services);
        }
    }
}

internal class RazorLibServiceConfig : IRazorLibServiceConfig
{
    private IServiceCollection services;

    public RazorLibServiceConfig(IServiceCollection services)
    {
        this.services = services;
    }

    public bool ShowTopRow { get; set; }

    /// <summary>
    /// Each call adds another Configure action. They run in order, so the last type given wins.
    /// </summary>
    public IRazorLibServiceConfig UseSectionRenderer<T>() where T : ComponentBase
    {
        services.Configure<OSCLink.Razor.Services.SectionsProviderOptions>(x => x.ComponentType = typeof(T));
        return this;
    }

    public void Apply()
    {
        services.Configure<OSCLink.Razor.Services.LayoutOptions>(x => x.ShowTopRow = this.ShowTopRow);
    }
}
