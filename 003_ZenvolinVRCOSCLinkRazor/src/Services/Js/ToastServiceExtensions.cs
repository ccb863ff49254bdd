using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.Razor.Services.Js;

/// <summary>
/// Builds danger-styled toasts that auto-hide after 5000 ms and keep a close button; the exception
/// type name always prefixes its message, e.g. "InvalidOperationException: boom".
/// </summary>
public static class ToastServiceExtensions
{
    /// <summary>A helper method for creating and populating an error message</summary>
    public static Task DisplayError(this ToastService service, Exception exception, CancellationToken ct = default)
        => DisplayError(service, exception, null, ct);

    /// <summary>A helper method for creating and populating an error message</summary>
    public static Task DisplayError(this ToastService service, Exception exception, string? message, CancellationToken ct = default)
        => service.DisplayToast(new Toast()
        {
            ShowCloseButton = true,
            AutoHideMilliseconds = 5000,
            Style = BootstrapStyle.Danger,
            Message = message is null
                ? exception.GetType().Name + ": " + exception.Message
                : $"{message}\n{exception.GetType().Name}: {exception.Message}",
        }, ct);
}
