/*
 * Renders a small dropdown trigger: a button with a vertical three-dots icon, followed by a
 * Popover component that wraps the caller's ChildContent. Clicking the button passes the button's
 * captured element reference to JsHelpers.Dropdowns with "toggle" and "bottom-end". The caller's
 * Class is appended to the button's fixed classes, and any unmatched attributes are spread onto
 * the same button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Popovers;

public class MoreActions : ComponentBase
{
    [Inject]
    private JsHelpers Js { get; set; } = null!;

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Set by the reference capture during rendering, so it holds the button by the time a click
    /// can reach Toggle.
    /// </summary>
    private ElementReference element;

    private async Task Toggle() => await Js.Dropdowns(element, "toggle", "bottom-end");

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dropdown");
        __builder.OpenElement(2, "button");
        // A null Class adds nothing, because string concatenation treats null as empty, leaving
        // only a trailing space.
        __builder.AddAttribute(3, "class", "btn btn-sm h-100 " + Class);
        __builder.AddAttribute(4, "aria-haspopup", "true");
        __builder.AddAttribute(5, "aria-expanded", "false");
        __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        // These come after the fixed attributes, so a caller attribute with the same name, such as
        // class or aria-expanded, takes precedence over the value set above.
        __builder.AddMultipleAttributes(7, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes!));
        __builder.AddElementReferenceCapture(8, __value => element = __value);
        __builder.AddMarkupContent(9, "<i class=\"bi bi-three-dots-vertical text-body-secondary d-block\"></i>");
        __builder.CloseElement();
        __builder.AddMarkupContent(10, "\r\n\r\n    ");
        __builder.OpenComponent<Popover>(11);
        __builder.AddAttribute(12, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(13, ChildContent);
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
