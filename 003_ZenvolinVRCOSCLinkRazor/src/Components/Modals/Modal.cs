/*
 * Renders a Bootstrap modal from component state alone, without Bootstrap's script. When Show is
 * false nothing is emitted. When it is true, the dialog markup and a backdrop are emitted with the
 * show classes already applied. Dismiss is how the modal closes itself: the header button calls
 * it, and the body and footer templates receive the modal instance so they can call it too.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.Razor.Extensions;
using Zenvolin.VRC.OSCLink.Razor.Extensions.ComponentStyling;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Modals;

/// <summary>
/// A Bootstrap modal dialog, shown while <see cref="Show"/> is true. Nothing of its body is
/// rendered while it is hidden. The header's close button dismisses it: it hides itself and reports
/// through <see cref="ShowChanged"/> and <see cref="Dismissed"/>.
/// </summary>
public class Modal : ComponentBase
{
    [Parameter] public bool Show { get; set; }
    [Parameter] public EventCallback<bool> ShowChanged { get; set; }
    [Parameter] public EventCallback Dismissed { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public bool DismissButton { get; set; }

    /// <summary>
    /// Each of these names the Bootstrap modal variable its value is meant for. The style attribute
    /// is built from RenderCssVariables on this instance.
    /// </summary>
    [Parameter, CssVariable("--bs-modal-width")] public string? Width { get; set; }
    [Parameter, CssVariable("--bs-modal-padding")] public string? Padding { get; set; }
    [Parameter, CssVariable("--bs-modal-header-padding")] public string? HeaderPadding { get; set; }

    [Parameter] public RenderFragment<Modal>? ChildContent { get; set; }
    [Parameter] public RenderFragment<Modal>? Footer { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Show is cleared before the callbacks so the next render emits nothing, even when no parent
    /// binds ShowChanged. ShowChanged then updates a two-way binding, and Dismissed fires last.
    /// </summary>
    public async Task Dismiss()
    {
        Show = false;
        await ShowChanged.InvokeAsync(false);
        await Dismissed.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Show)
            return;

        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, AdditionalAttributes!);
        // d-block makes the dialog visible without Bootstrap's script, which would otherwise
        // control its display. Showing and hiding is done only by rendering or not rendering.
        builder.AddAttribute(2, "class", AdditionalAttributes.Class("modal fade show d-block"));
        builder.AddAttribute(3, "style", AdditionalAttributes.Style(this.RenderCssVariables()));
        builder.AddAttribute(4, "tabindex", "-1");
        builder.AddAttribute(5, "role", "dialog");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-dialog modal-dialog-centered modal-dialog-scrollable");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-content");

        // The header appears only with a title or a close button. With only the button, the h5 is
        // still rendered, empty.
        if (Title is not null || DismissButton)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "modal-header");
            builder.OpenElement(12, "h5");
            builder.AddAttribute(13, "class", "modal-title");
            builder.AddContent(14, Title);
            builder.CloseElement();
            if (DismissButton)
            {
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "type", "button");
                builder.AddAttribute(17, "class", "btn-close");
                builder.AddAttribute(18, "aria-label", "Close");
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "modal-body");
        // A null ChildContent leaves the body div in place but empty.
        builder.AddContent(22, ChildContent?.Invoke(this));
        builder.CloseElement();

        if (Footer is not null)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "modal-footer");
            builder.AddContent(25, Footer(this));
            builder.CloseElement();
        }

        // These close modal-content, modal-dialog and the outer modal div in that order, so the
        // backdrop below is a sibling of the modal, not inside it.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "modal-backdrop fade show");
        builder.CloseElement();
    }
}
