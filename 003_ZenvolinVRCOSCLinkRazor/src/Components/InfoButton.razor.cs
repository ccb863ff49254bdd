/*
 * Draws an info button that sets a private flag when clicked. While the flag is set, it renders a
 * Modal after the button holding the caller's content. The Modal's Dismissed callback clears the
 * flag, which removes the modal on the next render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.Razor.Components.Modals;

namespace Zenvolin.VRC.OSCLink.Razor.Components;

public class InfoButton : ComponentBase
{
    private bool opened;

    [Parameter, EditorRequired] public RenderFragment ChildContent { get; set; } = null!;
    [Parameter] public string Title { get; set; } = "Info";
    [Parameter] public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        // Class is added after the fixed classes, so a null Class leaves a trailing space.
        builder.AddAttribute(1, "class", "info-button btn btn-outline-secondary " + Class);
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { opened = true; }));
        builder.AddMarkupContent(3, "<i class=\"oi oi-info\"></i>");
        builder.CloseElement();

        if (!opened) return;

        builder.OpenComponent<Modal>(4);
        builder.AddComponentParameter(5, "Style", "--bs-modal-width: 66%");
        builder.AddComponentParameter(6, "Title", Title);
        builder.AddComponentParameter(7, "Dismissed", EventCallback.Factory.Create(this, () => { opened = false; }));
        // The caller's content is wrapped in a new fragment so it can be passed as the Modal's
        // ChildContent parameter.
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, ChildContent)));
        builder.CloseComponent();
    }
}
