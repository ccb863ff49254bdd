using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public partial class BlazorWebView
{
    private WebApplication? _host;

    /// <summary>
    /// Serves the root components to a browser at http://127.0.0.1:OSCLINK_WEB_PORT (default 5190),
    /// with interactive server rendering: the host page, the app's and the libraries' static files,
    /// and the components, whose services come from <paramref name="services"/> (the window's).
    /// Returns the address of the first page, <see cref="StartPath"/>.
    /// </summary>
    public async Task<Uri> StartAsync(IServiceProvider services)
    {
        var port = int.Parse(Environment.GetEnvironmentVariable("OSCLINK_WEB_PORT") ?? "5190");
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            EnvironmentName = Environments.Development,
            ContentRootPath = AppContext.BaseDirectory,
        });
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(System.Net.IPAddress.Loopback, port));
        BlazorWebViewServices.AddTo(builder.Services, services);
        builder.Services.AddServerSideBlazor(options =>
        {
            options.DetailedErrors = true;
            foreach (var (component, index) in RootComponents.Select((x, i) => (x, i)))
                options.RootComponents.RegisterForJavaScript(component.ComponentType!, $"root-{index}");
        });

        _host = builder.Build();
        _host.UseStaticFiles();
        _host.MapBlazorHub();
        _host.MapFallback(async context =>
        {
            context.Response.ContentType = "text/html";
            await context.Response.WriteAsync(HostPageHtml(_host.Environment.WebRootFileProvider));
        });
        await _host.StartAsync();
        return new Uri($"http://127.0.0.1:{port}/{StartPath.TrimStart('/')}");
    }

    public async Task StopAsync()
    {
        if (_host is not null)
            await _host.DisposeAsync();
        _host = null;
    }

    /// <summary>
    /// The host page, with the webview's script replaced by the server's, which then adds the root
    /// components to their elements.
    /// </summary>
    private string HostPageHtml(Microsoft.Extensions.FileProviders.IFileProvider files)
    {
        var page = files.GetFileInfo(Regex.Replace(HostPage ?? "wwwroot/index.html", "^wwwroot/", ""));
        using var reader = new StreamReader(page.CreateReadStream());
        var roots = string.Join("", RootComponents.Select((x, i) =>
            $"Blazor.rootComponents.add(document.querySelector('{x.Selector}'), 'root-{i}', {{}});"));
        return Regex.Replace(reader.ReadToEnd(), """<script[^>]*src="_framework/blazor\.webview\.js"[^>]*></script>""",
            $$"""<script src="_framework/blazor.server.js" autostart="false"></script><script>Blazor.start().then(() => { {{roots}} });</script>""");
    }
}
