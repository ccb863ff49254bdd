/*
 * Lets callers start from an ElementReference instead of the JsHelpers instance, with each method
 * forwarding its arguments unchanged to the matching JsHelpers call; FocusAndSelect is built on
 * Trigger with a fixed event list.
 */
using System.Drawing;
using Microsoft.AspNetCore.Components;

namespace Zenvolin.VRC.OSCLink.Razor.Services.Js;

/// <summary>
/// FocusAndSelect sends the event names focus and select in that order, with a null selector unless
/// one is given.
/// </summary>
public static class JsHelpersExtensions
{
    /// <inheritdoc cref="JsHelpers.Collapse(ElementReference,bool,CancellationToken)"/>
    public static async ValueTask Collapse(this ElementReference element, JsHelpers js, bool state, CancellationToken cancellationToken = default)
       => await js.Collapse(element, state, cancellationToken);

    /// <inheritdoc cref="JsHelpers.CustomCollapse(ElementReference,bool,int,CancellationToken)"/>
    public static async ValueTask CustomCollapse(this ElementReference element, JsHelpers js, bool state, int millis = 350, CancellationToken cancellationToken = default)
        => await js.CustomCollapse(element, state, millis, cancellationToken);

    /// <inheritdoc cref="JsHelpers.GetBoundingBox(ElementReference,CancellationToken)"/>
    public static async ValueTask<RectangleF> GetBoundingBox(this ElementReference element, JsHelpers js, CancellationToken cancellationToken = default)
        => await js.GetBoundingBox(element, cancellationToken);

    /// <inheritdoc cref="JsHelpers.Trigger"/>
    public static async ValueTask FocusAndSelect(this JsHelpers js, ElementReference element, string? selector = null, CancellationToken cancellationToken = default)
       => await js.Trigger(element, selector, [ "focus", "select" ], cancellationToken);
}
