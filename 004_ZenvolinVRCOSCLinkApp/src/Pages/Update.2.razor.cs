/*
 * Drives the self-update page from the AutoUpdater. It checks for an update on initialization,
 * offers a download, shows download and unpack progress, and then offers install. What is shown
 * depends only on updater state. UpdateAvailable null means checking, false means nothing to do,
 * and true shows the buttons, with CurrentStep and Started choosing among download, progress and
 * install. The page re-renders on each Progress event and detaches that handler in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.App.Services.Updates;
using Zenvolin.Utilities.Formatting;

namespace Zenvolin.VRC.OSCLink.App.Pages;

[Route("/update")]
public class Update : ComponentBase, IDisposable
{
    /* ========================================================================
     * Injections
     */

    [Inject]
    private AutoUpdater Updater { get; set; } = null!;

    /* ========================================================================
     * Properties
     */

    private string ProgressCss => Updater.CurrentStep switch
    {
        AutoUpdaterProgressStep.Downloading => "progress-bar-animated progress-bar-striped",
        AutoUpdaterProgressStep.Unpacking => "progress-bar-animated progress-bar-striped bg-info",
        AutoUpdaterProgressStep.Ready => "bg-success",
        _ => throw new ArgumentOutOfRangeException(),
    };

    /// <summary>
    /// An unknown total shows as "?", for example "Downloading update... (X / ?)".
    /// </summary>
    private string ProgressLabel => Updater.CurrentStep switch
    {
        AutoUpdaterProgressStep.Downloading => $"Downloading update... ({Updater.DownloadedBytes.FormatDataUnit()} / {(Updater.DownloadSize?.FormatDataUnit() ?? "?")})",
        AutoUpdaterProgressStep.Unpacking => $"Unpacking files... ({Updater.UnpackedBytes.FormatDataUnit()} / {(Updater.UnpackedSize?.FormatDataUnit() ?? "?")})",
        AutoUpdaterProgressStep.Ready => $"Update ready to install!",
        _ => throw new ArgumentOutOfRangeException(),
    };

    /// <summary>
    /// The value is treated as a fraction, since it is formatted with P. Ready is fixed at 1. These
    /// three properties are read only while Started is true, and ProgressLabel only outside Ready.
    /// Any other CurrentStep value throws.
    /// </summary>
    private float Progress => Updater.CurrentStep switch
    {
        AutoUpdaterProgressStep.Downloading => Updater.DownloadProgress,
        AutoUpdaterProgressStep.Unpacking => Updater.UnpackProgress,
        AutoUpdaterProgressStep.Ready => 1,
        _ => throw new ArgumentOutOfRangeException(),
    };

    /* ========================================================================
     * Rendering
     */

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column p-3 gap-2 align-items-md-center");

        // UpdateAvailable has three states: null means the check hasn't finished, false means no
        // update, and true shows the update controls.
        if (Updater.UpdateAvailable is null)
        {
            builder.AddMarkupContent(2, "<div>Checking for updates...</div>");
        }
        else if (!Updater.UpdateAvailable.Value)
        {
            builder.AddMarkupContent(3, "<div>No update available</div>");
        }
        else
        {
            // Once the download is unpacked, the install button replaces the download button.
            if (Updater.CurrentStep == AutoUpdaterProgressStep.Ready)
            {
                builder.OpenElement(4, "button");
                builder.AddAttribute(5, "class", "btn btn-success col-md-6");
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnInstallClicked));
                builder.AddMarkupContent(7, " Install update v");
                // The cast to object selects the AddContent overload that renders Version as text.
                builder.AddContent(8, (object)Updater.Version);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "class", "btn btn-primary col-md-6");
                builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDownloadClicked));
                // A false bool attribute is omitted from the markup. The button is therefore
                // disabled only while the update is in progress, which prevents a second
                // PrepareUpdateAsync call.
                builder.AddAttribute(12, "disabled", Updater.Started);
                if (Updater.Started)
                {
                    builder.AddContent(13, ProgressLabel);
                }
                else
                {
                    builder.AddContent(14, "Download update (v");
                    builder.AddContent(15, (object)Updater.Version);
                    builder.AddMarkupContent(16, ")\n");
                }
                builder.CloseElement();
            }

            if (Updater.Started)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "progress col-md-6");
                builder.AddAttribute(19, "style", "height: 1.5rem");

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "progress-bar " + ProgressCss);
                builder.AddAttribute(22, "role", "progressbar");
                // Disabling the Bootstrap transition makes the bar jump to each reported value. In
                // an en-US culture, 0.456 gives a width of 46% and the label 45.6%.
                builder.AddAttribute(23, "style", "--bs-progress-bar-transition: none; width: " + Progress.ToString("P0"));
                builder.AddContent(24, Progress.ToString("P1"));
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /* ========================================================================
     * Lifecycle methods
     */

    protected override async Task OnInitializedAsync()
    {
        // The handler is subscribed before the check is awaited, so progress reported during or
        // after CheckAsync already re-renders the page.
        Updater.Progress += UpdaterOnProgress;
        await Updater.CheckAsync();
    }

    private void UpdaterOnProgress()
    {
        StateHasChanged();
    }

    public void Dispose()
    {
        // Detaching prevents the updater from calling back into a disposed page.
        Updater.Progress -= UpdaterOnProgress;
    }

    /* ========================================================================
     * Private methods
     */

    private async Task OnDownloadClicked()
    {
        // Progress arrives through the Progress event while this call is awaited, not through its
        // result.
        await Updater.PrepareUpdateAsync();
    }

    private void OnInstallClicked()
    {
        Updater.InstallUpdate();
    }
}
