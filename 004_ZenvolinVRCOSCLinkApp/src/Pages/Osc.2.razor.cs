/*
 * Builds the OSC control page as a hand-written render tree. It has Start/Stop buttons for the
 * shared OscServerManager, a button that copies the session link, and a log view. The component
 * subscribes to the manager's Toggled event when it initializes and unsubscribes in Dispose. Each
 * toggle asks for a re-render through InvokeAsync, so the Start/Stop swap also appears when
 * someone else starts or stops the server. Starting the client at once copies the session URL to
 * the clipboard and shows a toast. The URL is built from the configured server address and the
 * current session id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Zenvolin.VRC.OSCLink.App.Components.Logging;
using Zenvolin.VRC.OSCLink.App.Services.Logging;
using Zenvolin.VRC.OSCLink.App.Services.Osc;
using Zenvolin.VRC.OSCLink.Razor;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Zenvolin.VRC.OSCLink.App.Pages;

[Route("/osc")]
public class Osc : ComponentBase, IDisposable
{
    /* ========================================================================
     * Injections
     */

    [Inject]
    private IOptions<ServerConfiguration> ServerConfig { get; set; } = null!;

    [Inject]
    private AppLogService Logs { get; set; } = null!;

    [Inject]
    private ToastService Toasts { get; set; } = null!;

    [Inject]
    private OscServerManager OscServer { get; set; } = null!;

    /* ========================================================================
     * Fields
     */

    private bool debug;

    /* ========================================================================
     * Properties
     */

    private string DebugButtonClass => debug ? "btn-success" : "btn-outline-secondary";

    /// <summary>
    /// This is null when there is no server or no session yet, because the null-conditional chain
    /// stops at either point instead of throwing.
    /// </summary>
    private string? SessionId => OscServer.Server?.Sync.StateClient.Session?.Id;

    /* ========================================================================
     * Rendering
     */

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The integer sequence numbers are fixed per source position so the renderer can diff
        // renders. When editing, keep them unique and literal rather than computed.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "OSC")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-flex flex-column gap-2 p-3");

        // Controls
        builder.OpenElement(5, "div");
        builder.AddMarkupContent(6, "<h3>Controls</h3>");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex gap-2");
        // Only one branch renders at a time. Stopped shows Start; running shows Stop plus Copy.
        // Each branch has its own sequence numbers, so the diff treats them as different elements.
        if (!OscServer.IsRunning)
        {
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "btn btn-primary");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Start));
            builder.AddMarkupContent(12, "<i class=\"oi oi-power-standby\"></i> Start OSC Client ");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "btn btn-danger");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Stop));
            builder.AddMarkupContent(16, "<i class=\"oi oi-power-standby\"></i> ");
            builder.AddMarkupContent(17, "<span>Stop OSC Client</span>");
            builder.CloseElement();

            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "class", "btn btn-outline-primary");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopySessionUrl));
            builder.AddMarkupContent(21, "<i class=\"oi oi-link-intact\"></i> Copy session url ");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Logs
        builder.OpenElement(22, "div");
        builder.OpenElement(23, "h3");
        builder.AddMarkupContent(24, " Logs ");

        builder.OpenElement(25, "button");
        // The class is recomputed on every render, so it follows the debug flag after each toggle.
        builder.AddAttribute(26, "class", "btn btn-sm " + DebugButtonClass);
        // The handler only flips the flag. The EventCallback re-renders the component after it
        // runs, and that updates both this button's class and the log view's level.
        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => debug = !debug));
        builder.AddMarkupContent(28, "<i class=\"oi oi-excerpt\"></i> Show debug");
        builder.CloseElement();

        builder.AddMarkupContent(29, " ");

        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "class", "btn btn-sm btn-outline-danger");
        // The Clear method of the injected log service is bound directly as the click handler.
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Logs.Clear));
        builder.AddMarkupContent(33, "<i class=\"oi oi-trash\"></i> Clear");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenComponent<AppLogView>(34);
        builder.AddComponentParameter(35, "ShowFilters", false);
        // Debug is passed when the debug toggle is on, and Information otherwise. The value is
        // cast to a nullable LogLevel.
        builder.AddComponentParameter(36, "MinLevel", (LogLevel?)(debug ? LogLevel.Debug : LogLevel.Information));
        builder.AddComponentParameter(37, "CategoryFilter", "Zenvolin.VRC.OSCLink");
        builder.CloseComponent();

        builder.CloseElement();

        builder.CloseElement();
    }

    /* ========================================================================
     * Lifecycle methods
     */

    protected override void OnInitialized()
    {
        // The page re-renders whenever the server is started or stopped, whether by this page or
        // elsewhere.
        OscServer.Toggled += OnOscServerToggled;
    }
    
    public void Dispose()
    {
        // Detaching is required because the manager can outlive this page. Otherwise it would keep
        // invoking the handler of a disposed component.
        OscServer.Toggled -= OnOscServerToggled;
    }

    /* ========================================================================
     * Private methods
     */

    private void OnOscServerToggled()
    {
        // InvokeAsync moves the re-render onto the renderer's dispatcher, since Toggled may be
        // raised outside the render context.
        InvokeAsync(StateHasChanged);
    }

    private async Task Start()
    {
        await OscServer.StartAsync();
        // This runs only if StartAsync completed without throwing. If SessionId is still null, the
        // copied text ends in a bare '#'.
        await CopySessionUrl();
    }

    private async Task Stop()
    {
        await OscServer.StopAsync();
    }

    private async Task CopySessionUrl()
    {
        // With server address A and session id X, the clipboard gets "A#X".
        await Clipboard.SetTextAsync($"{ServerConfig.Value.ServerAddress}#{SessionId}");

        var toast = new Toast()
        {
            Message = "Copied session url to clipboard",
            Style = BootstrapStyle.Info,
        };
        // The toast is shown only after the clipboard write has been awaited.
        await Toasts.DisplayToast(toast);
    }
}
