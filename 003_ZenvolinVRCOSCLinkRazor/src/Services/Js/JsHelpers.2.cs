/*
 * Wraps browser JavaScript calls for Blazor components. A scoped service forwards scrolling,
 * visibility checks, collapsing, bounding boxes, tooltips, dropdowns, toasts, theme changes and
 * event triggering to functions exported by a helpers.js module. The module is imported lazily, on
 * the first call that needs it. The import task is cached, so later calls await the same import.
 * Alert alone calls a global window function directly. The extension methods let callers write
 * element.Collapse(js, ...) and route through the same instance.
 */
using System.Drawing;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Razor.Services.Js;

[Scoped]
public class JsHelpers
{
    private IJSRuntime js;
    /// <summary>
    /// Lazy defers the import until first use and keeps the resulting task, so every later call
    /// awaits that same task, including when it faulted.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> moduleTask;

    /// <summary>
    /// Only stores the runtime and sets up the lazy import; no JavaScript runs until a method is
    /// called.
    /// </summary>
    public JsHelpers(IJSRuntime jsRuntime)
    {
        this.js = jsRuntime;

        // NOTE: We must add a CSS entry to wwwroot/App.css that will notify webpack to add this to the build
        moduleTask = new(() => js.InvokeAsync<IJSObjectReference>("import", "./_content/Zenvolin.VRC.OSCLink.Razor/ts/helpers.js").AsTask());
    }

    /// <summary>
    /// Goes straight to window.alert without loading the module.
    /// </summary>
    public async ValueTask Alert(object message, CancellationToken cancellationToken = default)
        => await js.InvokeVoidAsync("alert", cancellationToken, message);

    /// <summary>
    /// Each module call first awaits the cached import, then invokes the named export;
    /// cancellationToken applies to that invocation, not to the import itself.
    /// </summary>
    public async ValueTask ScrollTo(string selector, float top, float duration = 0, CancellationToken cancellationToken = default)
        => await (await moduleTask.Value).InvokeVoidAsync("scrollTo", cancellationToken, selector, top, duration);

    /// <summary>
    /// threshold and mode are passed through unchanged to checkVisible, defaulting to 0 and
    /// "visible".
    /// </summary>
    public async ValueTask<bool> CheckVisible(string selector, float threshold = 0, string mode = "visible", CancellationToken cancellationToken = default)
        => await (await moduleTask.Value).InvokeAsync<bool>("checkVisible", cancellationToken, selector, threshold, mode);

    public async ValueTask Collapse(ElementReference element, bool state, CancellationToken cancellationToken = default)
        => await (await moduleTask.Value).InvokeVoidAsync("collapse", cancellationToken, element, state);

    /// <summary>
    /// millis defaults to 350 and is sent along with the state to customCollapse.
    /// </summary>
    public async ValueTask CustomCollapse(ElementReference element, bool state, int millis = 350, CancellationToken cancellationToken = default)
        => await (await moduleTask.Value).InvokeVoidAsync("customCollapse", cancellationToken, element, state, millis);

    /// <summary>
    /// The JSON result from getBoundingBox is deserialized into a RectangleF.
    /// </summary>
    public async ValueTask<RectangleF> GetBoundingBox(ElementReference element, CancellationToken cancellationToken = default)
        => await (await moduleTask.Value).InvokeAsync<RectangleF>("getBoundingBox", cancellationToken, element);

    public async ValueTask<RectangleF[]> GetBoundingBoxes(ElementReference element, CancellationToken cancellationToken = default)
        => await (await moduleTask.Value).InvokeAsync<RectangleF[]>("getBoundingBoxes", cancellationToken, element);

    public async ValueTask EnableTooltips(ElementReference[] elements, CancellationToken cancellationToken = default)
        => await (await moduleTask.Value).InvokeVoidAsync("enableTooltips", cancellationToken, elements);

    /// <summary>
    /// The export invoked is dropdown; omitted placement and autoClose are sent as null.
    /// </summary>
    public async ValueTask Dropdowns(ElementReference element, string action, string placement = null, string autoClose = null, CancellationToken cancellationToken = default)
        => await (await moduleTask.Value).InvokeVoidAsync("dropdown", cancellationToken, element, action, placement, autoClose);

    /// <summary>
    /// A null autoHideMs is sent as null, leaving the hide behavior to createToast.
    /// </summary>
    public async ValueTask CreateToast(string id, string html, int? autoHideMs, CancellationToken cancellationToken = default)
        => await (await moduleTask.Value).InvokeVoidAsync("createToast", cancellationToken, id, html, autoHideMs);

    public async ValueTask UpdateToast(string id, string html, CancellationToken cancellationToken = default)
        => await (await moduleTask.Value).InvokeVoidAsync("updateToast", cancellationToken, id, html);

    /// <summary>
    /// Calls the module's setAttribute on the html element, e.g. ChangeTheme("dark") sets
    /// data-bs-theme to "dark".
    /// </summary>
    public async ValueTask ChangeTheme(string theme, CancellationToken cancellationToken = default)
        => await (await moduleTask.Value).InvokeVoidAsync("setAttribute", cancellationToken, "html", "data-bs-theme", theme);

    public async ValueTask Trigger(ElementReference element, string selector, string[] events, CancellationToken cancellationToken = default)
        => await (await moduleTask.Value).InvokeVoidAsync("trigger", cancellationToken, element, selector, events);
}

/// <summary>
/// Element-first forms that forward to a JsHelpers instance, which the caller must pass explicitly.
/// </summary>
public static class JsHelpersExtensions
{
    public static async ValueTask Collapse(this ElementReference element, JsHelpers js, bool state, CancellationToken cancellationToken = default)
        => await js.Collapse(element, state, cancellationToken);

    public static async ValueTask CustomCollapse(this ElementReference element, JsHelpers js, bool state, int millis = 350, CancellationToken cancellationToken = default)
        => await js.CustomCollapse(element, state, millis, cancellationToken);

    public static async ValueTask<RectangleF> GetBoundingBox(this ElementReference element, JsHelpers js, CancellationToken cancellationToken = default)
        => await js.GetBoundingBox(element, cancellationToken);

    /// <summary>
    /// Sends the events focus and select, in that order, to trigger; a null selector is passed
    /// through as null.
    /// </summary>
    public static async ValueTask FocusAndSelect(this JsHelpers js, ElementReference element, string selector = null, CancellationToken cancellationToken = default)
        => await js.Trigger(element, selector, ["focus", "select"], cancellationToken);
}
