// Stand-ins for what the platform provides a MAUI app: a dispatcher, handlers, and the Essentials
// the app uses. Settings: OSCLINK_PICK_FILE (the file the picker answers), OSCLINK_SHARE_FOLDER (where
// shared files are copied; default: the temporary folder).
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Storage;

namespace MauiHost;

/// <summary>
/// Runs dispatched work on the thread pool.
/// </summary>
internal sealed class HostDispatcherProvider : IDispatcherProvider
{
    private static readonly HostDispatcher Dispatcher = new();

    public IDispatcher GetForCurrentThread() => Dispatcher;

    private sealed class HostDispatcher : IDispatcher
    {
        public bool IsDispatchRequired => false;

        public bool Dispatch(Action action) => ThreadPool.QueueUserWorkItem(_ => action());

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => action(), TaskScheduler.Default);
            return true;
        }

        public IDispatcherTimer CreateTimer() => new HostTimer();
    }

    private sealed class HostTimer : IDispatcherTimer
    {
        private Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start() => _timer ??= new Timer(_ =>
        {
            Tick?.Invoke(this, EventArgs.Empty);
            if (!IsRepeating)
                Stop();
        }, null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}

/// <summary>
/// A handler without a platform view: it gives the element its MauiContext.
/// </summary>
internal class HostElementHandler<T>() : ElementHandler<T, object>(new PropertyMapper<T>()) where T : class, IElement
{
    protected override object CreatePlatformElement() => new();
}

/// <summary>
/// A view's handler without a platform view: it gives the view its MauiContext.
/// </summary>
internal sealed class HostViewHandler() : ViewHandler<IView, object>(new PropertyMapper<IView>())
{
    protected override object CreatePlatformView() => new();
}

/// <summary>
/// The application's handler; Quit ends the program.
/// </summary>
internal sealed class HostApplicationHandler : ElementHandler<IApplication, object>
{
    public HostApplicationHandler(TaskCompletionSource quit)
        : base(new PropertyMapper<IApplication>(), new CommandMapper<IApplication, HostApplicationHandler>
        {
            ["Terminate"] = (_, _, _) => quit.TrySetResult(),
        })
    {
    }

    protected override object CreatePlatformElement() => new();
}

/// <summary>
/// Keeps the text in memory and echoes it to the console.
/// </summary>
internal sealed class ConsoleClipboard : IClipboard
{
    private string? _text;

    public bool HasText => _text is not null;

    public event EventHandler<EventArgs>? ClipboardContentChanged;

    public Task SetTextAsync(string? text)
    {
        _text = text;
        Console.WriteLine($"Clipboard: {text}");
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public Task<string?> GetTextAsync() => Task.FromResult(_text);
}

/// <summary>
/// Answers with the file OSCLINK_PICK_FILE names; without it the pick is cancelled.
/// </summary>
internal sealed class SettingFilePicker : IFilePicker
{
    public Task<FileResult?> PickAsync(PickOptions? options = null)
        => Task.FromResult(Environment.GetEnvironmentVariable("OSCLINK_PICK_FILE") is { } path ? new FileResult(path) : null);

    public async Task<IEnumerable<FileResult?>> PickMultipleAsync(PickOptions? options = null)
        => [await PickAsync(options)];
}

/// <summary>
/// Copies shared files into the folder OSCLINK_SHARE_FOLDER names.
/// </summary>
internal sealed class FolderShare : IShare
{
    private static string Folder => Environment.GetEnvironmentVariable("OSCLINK_SHARE_FOLDER") ?? Path.GetTempPath();

    public Task RequestAsync(ShareTextRequest request)
    {
        Console.WriteLine($"Shared: {request.Text ?? request.Uri}");
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareFileRequest request) => Copy(request.File);

    public async Task RequestAsync(ShareMultipleFilesRequest request)
    {
        foreach (var file in request.Files)
            await Copy(file);
    }

    private static Task Copy(ShareFile file)
    {
        Directory.CreateDirectory(Folder);
        var destination = Path.Join(Folder, file.FileName);
        File.Copy(file.FullPath, destination, true);
        Console.WriteLine($"Shared: {destination}");
        return Task.CompletedTask;
    }
}
