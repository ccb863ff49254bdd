// Stand-in for MAUI's BlazorWebView (the package is not served here, and this machine has no
// webview). It takes the webview's place: the window's root components are served to a browser.
using System.Collections.ObjectModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public partial class BlazorWebView : View
{
    /// <summary>
    /// The host page, relative to the app's folder, e.g. <c>wwwroot/index.html</c>.
    /// </summary>
    public string? HostPage { get; set; }

    /// <summary>
    /// The path of the first page shown.
    /// </summary>
    public string StartPath { get; set; } = "/";

    public RootComponentsCollection RootComponents { get; } = [];
}

public class RootComponent
{
    /// <summary>
    /// The CSS selector of the element the component is rendered into.
    /// </summary>
    public string? Selector { get; set; }

    public Type? ComponentType { get; set; }
}

public class RootComponentsCollection : ObservableCollection<RootComponent>;

/// <summary>
/// The app's service collection, kept by AddMauiBlazorWebView.
/// </summary>
public sealed class BlazorWebViewServices(IServiceCollection services)
{
    public IServiceCollection Services { get; } = services;

    /// <summary>
    /// Adds the app's services to the services of the web host that renders the components, as
    /// the webview shares them: the app's singletons are the same instances, scoped services live
    /// per browser tab. MAUI's platform services and the hosting services stay the web host's.
    /// </summary>
    public static void AddTo(IServiceCollection target, IServiceProvider app)
    {
        string[] hostNamespaces = ["Microsoft.Maui", "Microsoft.Extensions.Hosting", "Microsoft.Extensions.Diagnostics"];
        var services = app.GetRequiredService<BlazorWebViewServices>().Services
            .Where(x => !hostNamespaces.Any(x.ServiceType.Namespace!.StartsWith));
        foreach (var group in services.GroupBy(x => (x.ServiceType, x.ServiceKey)))
        {
            foreach (var (descriptor, index) in group.Select((x, i) => (x, i)))
            {
                if (descriptor is { Lifetime: ServiceLifetime.Singleton, ServiceType.IsGenericTypeDefinition: false, IsKeyedService: false })
                {
                    // Added as instances, so the web host does not dispose the app's singletons.
                    target.Add(ServiceDescriptor.Singleton(descriptor.ServiceType, app.GetServices(descriptor.ServiceType).ElementAt(index)!));
                }
                else
                {
                    target.Add(descriptor);
                }
            }
        }
    }
}
