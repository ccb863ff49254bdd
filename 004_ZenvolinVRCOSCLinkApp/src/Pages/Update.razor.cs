/*
 * Code-behind for the /update page that drives the injected AutoUpdater and shows its state as a
 * progress bar. On initialization it subscribes to Progress and starts a check, and each Progress
 * event re-renders the page. ProgressCss, ProgressLabel and Progress each map CurrentStep to a
 * style, a text and a fraction. The download button calls PrepareUpdateAsync, the install button
 * calls InstallUpdate, and Dispose removes the handler.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Zenvolin.Utilities.Formatting;
using Zenvolin.VRC.OSCLink.App.Services.Updates;

namespace Zenvolin.VRC.OSCLink.App.Pages;

[Route("/update")]
public partial class Update : IDisposable
{
    [Inject]
    private AutoUpdater Updater { get; set; } = null!;

    /// <summary>
    /// Any CurrentStep other than Downloading, Unpacking or Ready throws in all three getters. They
    /// may only be read while one of these steps is current.
    /// </summary>
    private string ProgressCss =>
        Updater.CurrentStep switch
        {
            AutoUpdaterProgressStep.Downloading => "progress-bar-animated progress-bar-striped",
            AutoUpdaterProgressStep.Unpacking => "progress-bar-animated progress-bar-striped bg-info",
            AutoUpdaterProgressStep.Ready => "bg-success",
            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// When a total is unknown it is shown as '?'. For example, a null DownloadSize yields
    /// "(downloaded / ?)".
    /// </summary>
    private string ProgressLabel =>
        Updater.CurrentStep switch
        {
            AutoUpdaterProgressStep.Downloading => $"Downloading update... ({Updater.DownloadedBytes.FormatDataUnit()} / {Updater.DownloadSize?.FormatDataUnit() ?? "?"})",
            AutoUpdaterProgressStep.Unpacking => $"Unpacking files... ({Updater.UnpackedBytes.FormatDataUnit()} / {Updater.UnpackedSize?.FormatDataUnit() ?? "?"})",
            AutoUpdaterProgressStep.Ready => $"Update ready to install!",
            _ => throw new ArgumentOutOfRangeException()
        };

    private float Progress =>
        Updater.CurrentStep switch
        {
            AutoUpdaterProgressStep.Downloading => Updater.DownloadProgress,
            AutoUpdaterProgressStep.Unpacking => Updater.UnpackProgress,
            AutoUpdaterProgressStep.Ready => 1,
            _ => throw new ArgumentOutOfRangeException()
        };
    
    protected override async Task OnInitializedAsync()
    {
        // Subscribing before the check lets progress raised during CheckAsync trigger re-renders.
        Updater.Progress += UpdaterOnProgress;
        await Updater.CheckAsync();
    }

    private void UpdaterOnProgress()
    {
        StateHasChanged();
    }

    public void Dispose()
    {
        Updater.Progress -= UpdaterOnProgress;
    }

    private async Task OnDownloadClicked()
    {
        await Updater.PrepareUpdateAsync();
    }

    private void OnInstallClicked()
    {
        Updater.InstallUpdate();
    }
}
