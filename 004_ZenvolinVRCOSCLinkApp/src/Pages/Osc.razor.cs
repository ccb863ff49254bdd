/*
 * Code-behind for the /osc page that starts and stops the OSC server through the injected
 * OscServerManager and shares the resulting session URL. It subscribes to the manager's Toggled
 * event on initialization and removes the handler in Dispose, re-rendering on each toggle.
 * Starting the server also copies the configured server address, a '#', and the current session id
 * to the clipboard, then shows a toast.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Options;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Zenvolin.VRC.OSCLink.App.Services.Logging;
using Zenvolin.VRC.OSCLink.App.Services.Osc;
using Zenvolin.VRC.OSCLink.Razor;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.App.Pages;

[Route("/osc")]
public partial class Osc : IDisposable
{
    [Inject]
    private IOptions<ServerConfiguration> ServerConfig { get; set; } = null!;

    [Inject]
    private AppLogService Logs { get; set; } = null!;

    [Inject]
    private ToastService Toasts { get; set; } = null!;
    
    [Inject]
    private OscServerManager OscServer { get; set; } = null!;
    
    private bool debug;
    private string DebugButtonClass => debug ? "btn-success" : "btn-outline-secondary";
    /// <summary>
    /// This is null when there is no server or no session. In that case CopySessionUrl copies the
    /// address followed by a bare '#'.
    /// </summary>
    private string? SessionId => OscServer.Server?.Sync.StateClient.Session?.Id;

    protected override void OnInitialized()
    {
        OscServer.Toggled += OnOscServerToggled;
    }

    public void Dispose()
    {
        OscServer.Toggled -= OnOscServerToggled;
    }

    private void OnOscServerToggled()
    {
        // InvokeAsync runs the re-render through the component's dispatcher, so it works even if
        // Toggled is raised from another thread.
        InvokeAsync(StateHasChanged);
    }

    private async Task Start()
    {
        await OscServer.StartAsync();
        await CopySessionUrl();
    }

    private async Task Stop()
    {
        await OscServer.StopAsync();
    }

    private async Task CopySessionUrl()
    {
        await Clipboard.SetTextAsync(ServerConfig.Value.ServerAddress + '#' + SessionId);
        await Toasts.DisplayToast(new Toast
        {
            Message = "Copied session url to clipboard",
            Style = BootstrapStyle.Secondary
        });
    }
}
