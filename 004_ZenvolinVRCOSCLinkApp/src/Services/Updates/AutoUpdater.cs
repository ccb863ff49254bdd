/*
 * Checks a downloads web service for a newer Windows build of the app, downloads its zip archive
 * into a temporary file, and extracts it into a temporary directory. On Windows it then hands off
 * to a cmd script that replaces the installation directory and restarts the app. CheckAsync loads
 * the update info once into a shared task. PrepareUpdateAsync waits for that task, then runs the
 * download and the unpack exactly once, moving CurrentStep forward and raising Progress as bytes
 * arrive. InstallUpdate acts only once the step is Ready. Dispose removes the temporary file and
 * directory unless an install has been started.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.Utilities;
using Zenvolin.Utilities.Formatting;
using Zenvolin.Utilities.IO;
using Zenvolin.VRC.OSCLink.Api;
using Zenvolin.VRC.OSCLink.App.Common;
using Zenvolin.VRC.OSCLink.App.Data.Settings;
using Zenvolin.VRC.OSCLink.Shared;
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.Json;
using IO = System.IO;

namespace Zenvolin.VRC.OSCLink.App.Services.Updates;

[Singleton]
public class AutoUpdater : IDisposable
{
    private ILogger<AutoUpdater> log;
    private IServiceScopeFactory scopeFactory;

    // Used to check if downloader was already started
    private readonly Lock syncRoot = new();
    private volatile bool started;
    private volatile Task? infoLoadTask;

    // Used to prevent file download dir from being deleted when
    // the application is restarted to install an update.
    private bool installing;

    // Information about the downloadable file
    private DownloadInfo? info;

    // The file downloaded from the server
    private TempFile? downloadFile;

    // The directory where the update is stored temporarily until install
    private IO.DirectoryInfo? unpackDirectory;

    /// <inheritdoc />
    public AutoUpdater(ILogger<AutoUpdater> log, IServiceScopeFactory scopeFactory)
    {
        this.log = log;
        this.scopeFactory = scopeFactory;
    }

    /// <summary>
    /// True if the downloader process was already started
    /// by accessing <see cref="PrepareUpdateAsync"/>.
    /// </summary>
    public bool Started => started;

    /// <summary>
    /// Information about the progress of the update process
    /// </summary>
    public AutoUpdaterProgressStep CurrentStep { get; private set; }

    /// <summary>
    /// The version of the update, if any.
    /// </summary>
    public Version? Version => info?.Version;

    /// <summary>
    /// The build version and version, formatted as "{Version}+{Build}".
    /// </summary>
    public string? FullVersion => $"{Version}+{info?.Build}";

    /// <summary>
    /// True if the download info is loaded, and applications
    /// <see cref="Constants"/> indicates any possible update.
    /// </summary>
    public bool? UpdateAvailable
    {
        get
        {
            // This is null until the check task finishes. A check that ended with an
            // HttpRequestException leaves info null, so the result is then false.
            if (infoLoadTask is not { IsCompleted: true }) return null;

            return IsOutdated();
        }
    }

    /// <summary>
    /// Examples: with a running version of 1.2 and info version 1.3, the result is true. With 1.2
    /// and 1.2 but builds "a" and "b", the result is true. If the running build is null, only a
    /// newer version counts.
    /// </summary>
    private bool IsOutdated()
    {
        if (info == null) return false;

        // Return true if newer version
        if (Constants.Version < Version) return true;

        // No builds or newer version found
        if (Constants.Build == null) return false;
        if (Constants.Version > Version) return false;

        // Return true if different build found for same version
        if (Constants.Build != info.Build) return true;

        // Same version and build
        return false;
    }

    /// <summary>
    /// Amount of bytes already downloaded (0 when not yet downloaded)
    /// </summary>
    public long DownloadedBytes { get; private set; }

    /// <summary>
    /// Total download size (null when not yet known)
    /// </summary>
    public long? DownloadSize => info?.Size;

    /// <summary>
    /// Progress from 0 to 1 based on <see cref="DownloadedBytes"/>
    /// and <see cref="DownloadSize"/>.
    /// </summary>
    public float DownloadProgress => DownloadSize == null ? 0 : 
        (float) (DownloadedBytes / ((double) DownloadSize));

    /// <summary>
    /// Amount of bytes already unpacked (0 when not yet unpacked)
    /// </summary>
    public long UnpackedBytes { get; private set; }

    /// <summary>
    /// Total number of bytes unpacked (null when not yet known)
    /// </summary>
    public long? UnpackedSize { get; private set; }

    /// <summary>
    /// Progress from 0 to 1 based on <see cref="UnpackedBytes"/>
    /// and <see cref="UnpackedSize"/>.
    /// </summary>
    public float UnpackProgress => UnpackedSize == null ? 0 : 
        (float) (UnpackedBytes / ((double) UnpackedSize));

    /// <summary>
    /// Fires when the download or unpack progress changes
    /// </summary>
    public event Action? Progress;

    /// <summary>
    /// Fetches info about the update.
    /// </summary>
    /// <param name="ct"></param>
    /// <returns>A task that completes when the update info is loaded.</returns>
    public Task CheckAsync(CancellationToken ct = default)
    {
        // The first check skips the lock. The second check, made under the lock, lets only one
        // caller start CheckAsync_Inner. The stored task runs with that first caller's token.
        // WaitAsync lets every other caller cancel its own wait without cancelling the shared
        // task.
        if (infoLoadTask != null) return infoLoadTask.WaitAsync(ct);
        using var _ = syncRoot.EnterScope();
        if (infoLoadTask != null) return infoLoadTask.WaitAsync(ct);
        // The task stays stored once it has finished, so later calls get the same outcome instead
        // of checking again.
        return infoLoadTask = CheckAsync_Inner(ct);
    }

    private async Task CheckAsync_Inner(CancellationToken ct)
    {
        log.LogTrace("Current version: v{version}", Constants.InformationalVersion);

        log.LogDebug("Checking for updates...");

        // A scope is created because this singleton resolves DownloadsApiClient from the scoped
        // service provider.
        using var scope = scopeFactory.CreateScope();
        try
        {
            info = await scope.ServiceProvider.GetRequiredService<DownloadsApiClient>()
                .GetWindowsInfoAsync(ct);
        }
        catch (HttpRequestException e)
        {
            // Without the web service there is no update to offer; the app goes on.
            log.LogWarning("Could not check for updates: {message}", e.Message);
            return;
        }

        if (UpdateAvailable == true)
            log.LogInformation(
                "New update available (v{version})",
                FullVersion
            );
        else
            log.LogDebug(
                "Application is up-to-date (v{version})",
                FullVersion
            );
    }

    /// <summary>
    /// Prepares the application update as needed.
    /// </summary>
    /// <param name="ct"></param>
    public async Task PrepareUpdateAsync(CancellationToken ct = default)
    {
        // Wait for download info
        await CheckAsync(ct);

        // Check if already started
        if (started) return;
        using (syncRoot.EnterScope())
        {
            if (started) return;
            // This is set before any work starts, so a second caller returns at once while the
            // download is still running and must watch CurrentStep to learn when the update is
            // ready. It stays true even if a later step throws.
            started = true; // Prevent the download from being requested twice
        }

        log.LogInformation("Preparing update");
        // The unpack step reads downloadFile, so it must run only after the download has
        // completed.
        await DownloadFilesAsync(ct);
        await UnpackFilesAsync(ct);

        log.LogInformation(
            "Update {version} is ready to install",
            FullVersion
        );

        UpdateStep(AutoUpdaterProgressStep.Ready);
    }

    private async Task DownloadFilesAsync(CancellationToken ct)
    {
        UpdateStep(AutoUpdaterProgressStep.Downloading);

        using var scope = scopeFactory.CreateScope();
        var http = scope.ServiceProvider.GetRequiredService<HttpClient>();

        log.LogInformation("Downloading update {version} (size: {size})",
            FullVersion, DownloadSize);

        downloadFile = new TempFile();
        // This stream is disposed when the method returns, which closes the file before
        // UnpackFilesAsync opens it for reading.
        await using var stream = downloadFile.Value.File.OpenWrite();

        await using var download = await http.GetStreamAsync(info!.Url, ct);
        await CopyStreamWithPostback(
            download, stream,
            read =>
            {
                DownloadedBytes += read;
                UpdateProgress();
            }, ct);

        log.LogInformation("Update {version} finished downloading", FullVersion);
    }

    private async Task UnpackFilesAsync(CancellationToken ct)
    {
        UpdateStep(AutoUpdaterProgressStep.Unpacking);

        using (var archive = new ZipArchive(
            downloadFile!.Value.File.OpenRead(),
            ZipArchiveMode.Read))
        {
            // We may need this info in the Progress event
            UnpackedSize = archive.Entries.Sum(x => x.Length);

            // Create temporary directory for updated files
            unpackDirectory = IO.Directory.CreateTempSubdirectory($"OSCLink v{Version} Update Files ");

            log.LogInformation(
                "Unpacking update {version} (size: {size})",
                FullVersion, UnpackedSize);

            // The trailing separator stops a sibling directory from passing the prefix check. For
            // example, "...Files x2\a" does not start with "...Files x\".
            var basePath = IO.Path.TrimEndingDirectorySeparator(
                IO.Path.GetFullPath(unpackDirectory.FullName)) + IO.Path.DirectorySeparatorChar;

            // Iterate archive entries and extract them to the filesystem
            foreach (var item in archive.Entries)
            {
                // GetFullPath resolves ".." segments, so an entry named "../a.txt" lands outside
                // basePath and aborts the whole unpack with an IOException.
                var path = IO.Path.GetFullPath(IO.Path.Join(unpackDirectory.FullName, item.FullName));
                if (!path.StartsWith(basePath, StringComparison.Ordinal))
                    throw new IO.IOException(
                        $"Archive entry '{item.FullName}' is outside the extraction directory.");
                
                // The parent directory is created for every entry, including entries that only
                // describe directories.
                IO.Directory.CreateDirectory(IO.Path.GetDirectoryName(path)!);
                // Directory entries end in a separator and have an empty Name, so only real files
                // are opened and copied.
                if(!item.Name.IsNullOrEmpty())
                {
                    await using var file = IO.File.OpenWrite(path);
                    await CopyStreamWithPostback(
                        item.Open(), file,
                        read =>
                        {
                            UnpackedBytes += read;
                            UpdateProgress();
                        }, ct);
                }
            }
        }

        // Delete temporary zip file
        downloadFile.Value.Dispose();

        log.LogInformation("Update {version} finished unpacking", FullVersion);
    }

    /// <summary>
    /// Attempts to install the update using platform-specific code
    /// </summary>
    public void InstallUpdate()
    {
        // Nothing happens before PrepareUpdateAsync has reached Ready, and nothing happens on
        // platforms other than Windows.
        if (CurrentStep != AutoUpdaterProgressStep.Ready) return;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            InstallUpdate_Windows();
    }

    [SupportedOSPlatform("windows")]
    private void InstallUpdate_Windows()
    {
        log.LogInformation("Installing update {version}", FullVersion);
        // This flag makes Dispose keep unpackDirectory, because the script moves its contents
        // after this process exits.
        installing = true; // The script will take care of cleanup

        var execPath = Environment.ProcessPath!;
        var execDir = IO.Path.GetDirectoryName(execPath)!;

        // Strip characters that cmd would interpret from the server-provided version
        var versionText = string.Concat((FullVersion ?? "").Where(c => !"&|<>^\"%()".Contains(c)));

        // We can't overwrite ourselves, so we spawn a small
        // command script to install the update.
        // The script deletes the entire installation directory, moves the
        // updated files in, and starts the application again.
        IEnumerable<string[]> commands =
        [
            ["echo", "Installing update v" + versionText],
            ["timeout", "/T", "3", "/NOBREAK"], // Wait for the process to stop
            ["rmdir", "/q", "/s", execDir],
            ["robocopy", unpackDirectory!.FullName, execDir, "/MOVE", "/E", "/W:5"],
            ["start", execPath]
        ];

        // Join the commands with & to execute them in sequence
        var cmd = commands.SelectMany(x => x.Append("&")).SkipLast(1);

        // Each token is passed as its own argument after "/c". UseShellExecute with CreateNoWindow
        // false shows the console window while the script runs.
        Process.Start(new ProcessStartInfo("cmd", ["/c", ..cmd])
        {
            UseShellExecute = true,
            CreateNoWindow = false,
        });
        
        // The app quits right away so that the process has exited within the script's three-second
        // wait, before rmdir runs on its directory.
        Microsoft.Maui.Controls.Application.Current!.Quit();
    }

    /// <summary>
    /// Reads chunks of up to bufferSize bytes (512000 by default). Each chunk is written before the
    /// callback reports its count, and the loop ends when ReadAsync returns 0.
    /// </summary>
    static private async Task CopyStreamWithPostback(
        IO.Stream source,
        IO.Stream target,
        Action<int> readCallback,
        CancellationToken ct = default,
        int bufferSize = 512000)
    {
        var buf = new byte[bufferSize];
        int read;
        while ((read = await source.ReadAsync(buf, ct)) != 0)
        {
            await target.WriteAsync(buf, 0, read, ct);
            readCallback(read);
        }
    }

    /// <summary>
    /// A step change also raises Progress, so listeners see the new CurrentStep as well.
    /// </summary>
    private void UpdateStep(AutoUpdaterProgressStep step)
    {
        CurrentStep = step;
        UpdateProgress();
    }

    private void UpdateProgress()
    {
        Progress?.Invoke();
    }

    public void Dispose()
    {
        // This deletes the zip if the unpack step did not get to delete it.
        downloadFile?.Dispose();
        // The file is used to install the update, in this case, don't delete
        if (unpackDirectory?.Exists == true && !installing)
        {
            unpackDirectory.Delete(recursive: true);
            unpackDirectory = null;
        }
    }
}
