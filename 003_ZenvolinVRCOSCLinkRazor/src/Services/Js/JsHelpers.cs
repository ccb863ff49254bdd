/*
 * Wraps JavaScript interop calls for a page: Alert goes straight to the browser's global alert,
 * while every other method first awaits a lazily imported ES module and then invokes one of its
 * exports by name, passing the arguments and cancellation token through unchanged. The first
 * method that needs the module starts the import, and all later calls on the same instance share
 * it; the class is marked Scoped.
 */
using System.Drawing;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Zenvolin.VRC.OSCLink.Razor.Services.Js;

[Scoped]
public class JsHelpers
{
    /*
     * This is the thing:
     * We don't want to have to load 1.3mb of data just for a JS interop to call
     * Alert(). That's why we use `import` here, so the end user can request the
     * JavaScript when it is actually needed. Other than that, just always include
     * the Bootstrap JS file before you load this module.
     */
    private IJSRuntime _jsRuntime;
    /// <summary>
    /// Holding the Task inside Lazy means the import runs once per instance; every caller awaits
    /// the same task, so a failed import also faults later calls on this instance.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> moduleTask;

    public JsHelpers(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
        // The path follows the static web asset layout of a Razor class library,
        // _content/{assembly name}/, so it resolves only when that library's assets are served.
        moduleTask = new(() => _jsRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/Zenvolin.VRC.OSCLink.Razor/ts/helpers.js"
        ).AsTask());
    }

    // -- Default Stuff -- //

    public async ValueTask Alert(object? message, CancellationToken cancellationToken = default)
    {
        // Calls the window-level alert function directly and never triggers the module import.
        await _jsRuntime.InvokeVoidAsync("alert", cancellationToken, message);
    }


    // -- From helpers.ts -- //

    public async ValueTask ScrollTo(string selector, float top, float duration = 0f, CancellationToken cancellationToken = default)
    {
        // Awaiting the shared task is the step every module-backed method repeats; on first use it
        // also performs the import.
        var module = await moduleTask.Value;
        await module.InvokeVoidAsync("scrollTo", cancellationToken, selector, top, duration);
    }

    public async ValueTask<bool> CheckVisible(string selector, float threshold = 0f, string mode = "visible", CancellationToken cancellationToken = default)
    {
        var module = await moduleTask.Value;
        return await module.InvokeAsync<bool>("checkVisible", cancellationToken, selector, threshold, mode);
    }

    public async ValueTask Collapse(ElementReference element, bool state, CancellationToken cancellationToken = default)
    {
        var module = await moduleTask.Value;
        await module.InvokeVoidAsync("collapse", cancellationToken, element, state);
    }

    public async ValueTask CustomCollapse(ElementReference element, bool state, int millis = 350, CancellationToken cancellationToken = default)
    {
        var module = await moduleTask.Value;
        await module.InvokeVoidAsync("customCollapse", cancellationToken, element, state, millis);
    }

    public async ValueTask<RectangleF> GetBoundingBox(ElementReference element, CancellationToken cancellationToken = default)
    {
        var module = await moduleTask.Value;
        return await module.InvokeAsync<RectangleF>("getBoundingBox", cancellationToken, element);
    }

    public async ValueTask<RectangleF[]> GetBoundingBoxes(ElementReference element, CancellationToken cancellationToken = default)
    {
        var module = await moduleTask.Value;
        return await module.InvokeAsync<RectangleF[]>("getBoundingBoxes", cancellationToken, element);
    }

    public async ValueTask EnableTooltips(ElementReference[] elements, CancellationToken cancellationToken = default)
    {
        var module = await moduleTask.Value;
        await module.InvokeVoidAsync("enableTooltips", cancellationToken, elements);
    }

    /// <summary>
    /// Placement and autoClose are sent as JavaScript null when not given, leaving their handling
    /// to the dropdown export.
    /// </summary>
    public async ValueTask Dropdowns(ElementReference element, string action, string? placement = null, string? autoClose = null, CancellationToken cancellationToken = default)
    {
        var module = await moduleTask.Value;
        await module.InvokeVoidAsync("dropdown", cancellationToken, element, action, placement, autoClose);
    }

    public async ValueTask CreateToast(string id, string html, int? autoHideMs, CancellationToken cancellationToken = default)
    {
        var module = await moduleTask.Value;
        await module.InvokeVoidAsync("createToast", cancellationToken, id, html, autoHideMs);
    }

    public async ValueTask UpdateToast(string id, string html, CancellationToken cancellationToken = default)
    {
        var module = await moduleTask.Value;
        await module.InvokeVoidAsync("updateToast", cancellationToken, id, html);
    }

    public async ValueTask ChangeTheme(string theme, CancellationToken cancellationToken = default)
    {
        var module = await moduleTask.Value;
        // The theme is switched by setting data-bs-theme on the html element through the module's
        // generic setAttribute export.
        await module.InvokeVoidAsync("setAttribute", cancellationToken, "html", "data-bs-theme", theme);
    }

    public async ValueTask Trigger(ElementReference element, string? selector, string[] events, CancellationToken cancellationToken = default)
    {
        var module = await moduleTask.Value;
        await module.InvokeVoidAsync("trigger", cancellationToken, element, selector, events);
    }
}
