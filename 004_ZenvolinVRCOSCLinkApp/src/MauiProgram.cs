/*
 * Wires up the MAUI Blazor app at startup. Constants.LoadVersion runs first with this assembly,
 * then the configuration sources are added, then the services, and logging last, before Build
 * produces the app.
 */
using Microsoft.Extensions.Configuration;
using Zenvolin.DependencyInjection.Extensions;
using Zenvolin.VRC.OSCLink.App.Common;
using Zenvolin.VRC.OSCLink.App.Components.Layout;
using Zenvolin.VRC.OSCLink.App.Data;
using Zenvolin.VRC.OSCLink.App.Services;
using Zenvolin.VRC.OSCLink.App.Services.Logging;
using Zenvolin.VRC.OSCLink.App.Services.Osc;
using Zenvolin.VRC.OSCLink.Razor.Extensions;

namespace Zenvolin.VRC.OSCLink.App;

public static class MauiProgram
{
    /// <summary>
    /// Builds the app: its settings (appsettings.json, then OSCLINK_ environment variables, e.g.
    /// OSCLINK_Osc__SendPort), its services and its logging.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        Constants.LoadVersion(typeof(MauiProgram).Assembly);

        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        // The settings are read from an embedded resource with exactly that name. The stream is
        // disposed only when this method returns, after Build.
        using var settings = typeof(MauiProgram).Assembly.GetManifestResourceStream("appsettings.json")!;
        builder.Configuration.AddJsonStream(settings);
        // Added after the JSON so that environment values override it. The prefix is removed, and
        // __ separates section names.
        builder.Configuration.AddEnvironmentVariables("OSCLINK_");

        builder.Services.AddMauiBlazorWebView();
        builder.Services.AddRazorLibServices(builder.Configuration, c =>
        {
            c.ShowTopRow = true;
            c.UseSectionRenderer<AppOutlets>();
        });
        builder.Services.RunServiceBuilders();
        builder.Services.AddFactory<AppHttpClientFactory>(ServiceLifetime.Scoped);
        builder.Services.Configure<OscConfiguration>(builder.Configuration.GetSection("Osc"));
        builder.Services.AddAppDatabase(builder.Configuration.GetConnectionString("Default")!);

        builder.Logging.AddConfiguration(builder.Configuration.GetSection("Logging"));
        // Registers AppLogService as the logger provider by resolving it, so AppLogService must
        // itself be registered, and the same instance receives the logs.
        builder.Services.AddSingleton<ILoggerProvider>(services => services.GetRequiredService<AppLogService>());

        return builder.Build();
    }
}
