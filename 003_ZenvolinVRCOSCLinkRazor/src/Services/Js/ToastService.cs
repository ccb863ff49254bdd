/*
 * Shows Bootstrap toasts by rendering a Toast record through the ToastTemplate component into an
 * HTML string and passing that string, keyed by the toast's Id, to the JS helpers that create or
 * update it. The record holds the content and display options, and the extension methods build a
 * preset error toast from an exception.
 */
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.Utilities;
using Zenvolin.Utilities.Formatting;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.Razor.Extensions;

namespace Zenvolin.VRC.OSCLink.Razor.Services.Js;

[Transient]
public class ToastService
{
    private readonly BlazorRenderer _razor;
    private readonly JsHelpers _js;

    public ToastService(BlazorRenderer razor, JsHelpers js)
    {
        _razor = razor;
        _js = js;
    }

    public async Task DisplayToast(Toast toast, CancellationToken ct = default)
    {
        var html = await RenderToastAsync(toast);
        await _js.CreateToast(toast.Id, html, toast.AutoHideMilliseconds, ct);
    }

    public async Task UpdateToast(Toast toast, CancellationToken ct = default)
    {
        var html = await RenderToastAsync(toast);
        // The whole template is rendered again and sent with the record's existing Id, the same Id
        // DisplayToast used.
        await _js.UpdateToast(toast.Id, html, ct);
    }

    private async Task<string> RenderToastAsync(Toast toast)
    {
        return await _razor.RenderComponent<ToastTemplate>(new Dictionary<string, object?>
        {
            [nameof(ToastTemplate.Model)] = toast
        });
    }
}

public record Toast
{
    private static volatile int _counter;

    /// <summary>
    /// Each new record takes the next value of a static counter that is incremented atomically, so
    /// the first toast is "toast_1", the next "toast_2", and so on across the process.
    /// </summary>
    public string Id { get; } = $"toast_{Interlocked.Increment(ref _counter)}";

    public string? Image { get; init; }
    
    public string? Author { get; init; }
    
    public DateTime? Timestamp { get; init; }
    
    public bool ShowCloseButton { get; init; } = true;

    /// <remarks>-1 means disable auto hide</remarks>
    public int? AutoHideMilliseconds { get; init; } = 2500;
    
    public BootstrapStyle Style { get; init; } = BootstrapStyle.Default;

    public required string Message { get; init; }
}

public static class ToastServiceExtensions
{
    public static Task DisplayError(this ToastService service, Exception exception, CancellationToken ct = default)
        => service.DisplayError(exception, null, ct);

    /// <summary>
    /// For example, message "Save failed" with an InvalidOperationException("Bad state") gives
    /// "Save failed\nInvalidOperationException: Bad state", which the template renders as two
    /// lines.
    /// </summary>
    public static Task DisplayError(this ToastService service, Exception exception, string? message, CancellationToken ct = default)
        => service.DisplayToast(new()
        {
            ShowCloseButton = true,
            AutoHideMilliseconds = 5000,
            Style = BootstrapStyle.Danger,
            Message = message is null
                ? $"{exception.GetType().Name}: {exception.Message}"
                : $"{message}\n{exception.GetType().Name}: {exception.Message}"
        }, ct);
}
