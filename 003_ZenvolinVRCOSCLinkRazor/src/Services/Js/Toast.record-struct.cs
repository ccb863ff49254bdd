/*
 * Describes a toast notification with init-only display options. Each constructed toast gets its
 * own id from a shared counter, and Message must be set.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
namespace Zenvolin.VRC.OSCLink.Razor.Services.Js;

public readonly record struct Toast
{
    private static volatile int _counter;
    private readonly string _id;

    public Toast()
    {
        // Interlocked.Increment keeps ids distinct across threads, so the first toast gets
        // "toast_1". Note that default(Toast) skips this constructor and leaves Id null.
        _id = $"toast_{Interlocked.Increment(ref _counter)}";
    }

    public string Id => _id;
    public string? Image { get; init; }
    public string? Author { get; init; }
    public DateTime? Timestamp { get; init; }
    public bool ShowCloseButton { get; init; } = true;
    public int? AutoHideMilliseconds { get; init; } = 2500;

    public BootstrapStyle Style { get; init; } = BootstrapStyle.Default;
    public required string Message { get; init; }
}
