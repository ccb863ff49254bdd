using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.VRC.OSCLink.App.Common;

namespace Zenvolin.VRC.OSCLink.App.Services.Logging;

/// <summary>
/// The app's logger provider: it keeps every entry for the log views and writes it to
/// <see cref="LogFile"/>.
/// </summary>
[Singleton]
public sealed class AppLogService : ILoggerProvider
{
    private readonly List<AppLogEntry> _entries = [];
    private readonly StreamWriter _file;
    private bool _disposed;

    public AppLogService()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(LogFile)!);
        _file = new StreamWriter(new FileStream(LogFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) { AutoFlush = true };
    }

    public static string LogFile { get; } = Path.Join(Constants.UserDataFolder, "Logs", "latest.log");

    /// <summary>
    /// Raised on the thread that logged.
    /// </summary>
    public event Action<AppLogEntry>? Added;

    public event Action? Cleared;

    /// <summary>
    /// Every entry kept, newest first.
    /// </summary>
    public IReadOnlyList<AppLogEntry> Get()
    {
        lock (_entries)
            return _entries.AsEnumerable().Reverse().ToList();
    }

    public void Add(AppLogEntry entry)
    {
        lock (_entries)
        {
            _entries.Add(entry);
            if (!_disposed)
                _file.WriteLine(entry);
        }
        Added?.Invoke(entry);
    }

    /// <summary>
    /// Empties the kept entries; the file keeps them.
    /// </summary>
    public void Clear()
    {
        lock (_entries)
            _entries.Clear();
        Cleared?.Invoke();
    }

    public ILogger CreateLogger(string categoryName) => new Logger(this, categoryName);

    /// <summary>
    /// Closes the file; what is logged afterwards is only kept.
    /// </summary>
    public void Dispose()
    {
        lock (_entries)
        {
            _disposed = true;
            _file.Dispose();
        }
    }

    private sealed class Logger(AppLogService service, string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (IsEnabled(logLevel))
                service.Add(new AppLogEntry(DateTime.Now, logLevel, category, formatter(state, exception), exception));
        }
    }
}

public record AppLogEntry(DateTime Timestamp, LogLevel Level, string Category, string Message, Exception? Exception)
{
    public override string ToString()
        => $"{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level}] {Category}: {Message}{(Exception is null ? "" : System.Environment.NewLine + Exception)}";
}
