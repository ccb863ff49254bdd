/*
 * Shows and updates toasts by rendering ToastTemplate to an HTML string, with the Toast as its
 * Model parameter. It then hands that HTML and the toast's Id to the JS helpers. DisplayToast
 * creates a toast; UpdateToast replaces the HTML for that Id.
 */
using Zenvolin.DependencyInjection.Extensions.Attributes;

namespace Zenvolin.VRC.OSCLink.Razor.Services.Js;

[Transient]
public class ToastService
{
    private BlazorRenderer razor;
    private JsHelpers js;
    
    public ToastService(BlazorRenderer razor, JsHelpers js)
    {
        this.razor = razor;
        this.js = js;
    }

    public async Task DisplayToast(Toast toast, CancellationToken ct = default)
    {
        string html = await RenderToastAsync(toast);

        await js.CreateToast(toast.Id, html, toast.AutoHideMilliseconds, ct);
    }

    public async Task UpdateToast(Toast toast, CancellationToken ct = default)
    {
        string html = await RenderToastAsync(toast);
        
        await js.UpdateToast(toast.Id, html, ct);
    }

    /// <summary>
    /// Rendering takes no cancellation token; ct only reaches the JS call.
    /// </summary>
    private async Task<string> RenderToastAsync(Toast toast)
    {
        return await razor.RenderComponent<ToastTemplate>(new Dictionary<string, object>()
        {
            { "Model", toast },
        });
    }
}
