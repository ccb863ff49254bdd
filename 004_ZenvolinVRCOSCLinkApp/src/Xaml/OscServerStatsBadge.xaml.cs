/*
 * Shows whether the OSC server is running, with its send and receive rates, and copies a session
 * URL when its button is tapped. When the view gets a handler, it waits for MauiInterop to be
 * ready. It then takes the toast service, the OSC server manager and the server options from the
 * Blazor provider. Toggle events and stats updates store the latest values and redraw through
 * Refresh.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Zenvolin.VRC.OSCLink.App.Services;
using Zenvolin.VRC.OSCLink.App.Services.Osc;
using Zenvolin.VRC.OSCLink.Razor;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.App.Xaml;

public partial class OscServerStatsBadge : ContentView, IDisposable
{
    private MauiInterop? interop;
    private OscServerManager? osc;
    private ToastService? toasts;
    private OscServerStats lastStats;
    private IOptions<ServerConfiguration>? serverConfig;
    private string? SessionId => osc?.Server?.Sync.StateClient.Session?.Id;

    public OscServerStatsBadge() {
        InitializeComponent();
        // Draws the stopped state before any services arrive, because osc is still null.
        Refresh();
    }

    protected override async void OnHandlerChanged() {
        UnregisterEvents();
        // A view detached from its handler has no services to take until it gets a new one.
        if(Handler is null)
            return;

        // Suspends until the interop has completed its readiness source, so BlazorServices is set
        // when the lines below read it.
        interop = await Handler.GetRequiredService<MauiInterop>();
        toasts = interop.BlazorServices.GetRequiredService<ToastService>();
        osc = interop.BlazorServices.GetRequiredService<OscServerManager>();
        serverConfig = interop.BlazorServices.GetRequiredService<IOptions<ServerConfiguration>>();
        osc.Toggled += OnOscServerToggled;
    }

    private void OnOscServerToggled() {
        // Stats events are joined only when the manager reports running. The rates then change
        // when the next update arrives.
        if(osc!.IsRunning)
            osc.Server!.StatsUpdated += OnOscServerStatsUpdated;
        Refresh();
    }

    private void OnOscServerStatsUpdated(OscServerStats stats) {
        lastStats = stats;
        Refresh();
    }

    private async void SessionCodeButton_OnClicked(object? sender, EventArgs e) {
        if(SessionId == null)
            return;
        // The copied URL is the server address, then '#', then the session id.
        await Clipboard.SetTextAsync(serverConfig!.Value.ServerAddress + '#' + SessionId);
        await toasts!.DisplayToast(new Toast {
            Message = "Copied session url to clipboard",
            Style = BootstrapStyle.Success,
        });
    }

    private void Refresh() {
        InvalidateMeasure();
        var isRunning = osc?.IsRunning ?? false;

        // -1 leaves the minimum width unset, so only a running badge is held to at least 160 wide.
        StatusBadge.MinimumWidthRequest = isRunning ? 160 : -1;
        StatusLabel.Text = isRunning ? "Enabled" : "Disabled";
        OutboundLabel.IsVisible = isRunning;
        TransmitIcon.IsVisible = isRunning;
        InboundLabel.IsVisible = isRunning;

        // The parentheses sit in separate labels and rates round to whole numbers, so a send rate
        // of 12.4 and a receive rate of 3.6 show as "(12/s" and "4/s)".
        OutboundLabel.Text = $"({lastStats.SendRate:0}/s";
        InboundLabel.Text = $"{lastStats.ReceiveRate:0}/s)";
    }

    private void UnregisterEvents() {
        // interop is set only once handler services are taken, so osc is non-null past this check.
        if(interop == null)
            return;
        osc!.Toggled -= OnOscServerToggled;
    }

    public void Dispose() => UnregisterEvents();
}
