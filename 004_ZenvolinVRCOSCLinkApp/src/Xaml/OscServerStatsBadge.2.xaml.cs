/*
 * Shows whether the OSC server is running, with its send and receive rates, and copies a session
 * link when its button is clicked. When attached to a handler, it awaits the MAUI-Blazor interop,
 * takes the toast, OSC and configuration services from the Blazor provider, and subscribes to
 * server toggles. A toggle to running subscribes to that server's stats updates. Every toggle and
 * every stats update redraws the labels through Refresh.
 */
using Microsoft.Extensions.Options;
using Zenvolin.VRC.OSCLink.App.Services;
using Zenvolin.VRC.OSCLink.App.Services.Osc;
using Zenvolin.VRC.OSCLink.Razor;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.App.Xaml;

public partial class OscServerStatsBadge : Microsoft.Maui.Controls.ContentView, IDisposable
{
    private string? SessionId => osc?.Server?.Sync.StateClient.Session?.Id;

    private MauiInterop? interop;
    private OscServerManager? osc;
    private ToastService? toasts;

    private OscServerStats lastStats;

    private IOptions<ServerConfiguration>? serverConfig;

    public OscServerStatsBadge()
    {
        this.InitializeComponent();
        // No services are taken yet, so osc is null and the badge shows Disabled.
        Refresh();
    }

    protected override async void OnHandlerChanged()
    {
        // Unregister any previous events
        UnregisterEvents();

        // A view detached from its handler has no services to take until it gets a new one.
        if (this.Handler is null)
            return;

        // Then register events
        this.interop = await this.Handler.GetRequiredService<MauiInterop>();
        this.toasts = this.interop.BlazorServices.GetRequiredService<ToastService>();
        this.osc = this.interop.BlazorServices.GetRequiredService<OscServerManager>();
        this.serverConfig = this.interop.BlazorServices.GetRequiredService<IOptions<ServerConfiguration>>();

        osc.Toggled += OnOscServerToggled;
    }

    private void OnOscServerToggled()
    {
        // Stats are subscribed only while the server runs; a stopped toggle just redraws.
        if (osc!.IsRunning)
            osc.Server!.StatsUpdated += OnOscServerStatsUpdated;

        Refresh();
    }

    private void OnOscServerStatsUpdated(OscServerStats stats)
    {
        lastStats = stats;
        Refresh();
    }

    private async void SessionCodeButton_OnClicked(object sender, EventArgs e)
    {
        if (SessionId is not null)
        {
            // The link is the server address with the session id as its fragment, e.g. address#id.
            await Clipboard.SetTextAsync($"{serverConfig!.Value.ServerAddress}#{SessionId}");
            await toasts!.DisplayToast(new Toast
            {
                Message = "Copied session url to clipboard",
                Style = BootstrapStyle.Success
            });
        }
    }

    private void Refresh()
    {
        this.InvalidateMeasure();

        bool running = osc?.IsRunning == true;

        // A minimum width of -1 leaves the badge free to size to its content while stopped.
        StatusBadge.MinimumWidthRequest = running ? 160 : -1;
        StatusLabel.Text = running ? "Enabled" : "Disabled";
        OutboundLabel.IsVisible = running;
        TransmitIcon.IsVisible = running;
        InboundLabel.IsVisible = running;
        OutboundLabel.Text = $"({lastStats.SendRate:0}/s";
        InboundLabel.Text = $"{lastStats.ReceiveRate:0}/s)";
    }

    private void UnregisterEvents()
    {
        // Interop stays null until the first attach takes services, so nothing is unsubscribed
        // before then.
        if (interop is null) return;

        osc!.Toggled -= OnOscServerToggled;
    }

    public void Dispose()
    {
        UnregisterEvents();
    }
}
