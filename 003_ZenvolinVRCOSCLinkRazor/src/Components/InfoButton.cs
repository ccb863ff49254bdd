/*
 * Renders an info icon button paired with a Modal. Clicking the button sets the opened flag, which
 * flows into the modal's Show parameter. The modal reports closing back through ShowChanged, which
 * keeps the flag and the dialog in step. The caller's ChildContent becomes the modal body and
 * Title its heading.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Modal = Zenvolin.VRC.OSCLink.Razor.Components.Modals.Modal;

namespace Zenvolin.VRC.OSCLink.Razor.Components;

public class InfoButton : ComponentBase
{
    private bool opened = false;

    [Parameter, EditorRequired]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string Title { get; set; } = "Info";

    [Parameter] public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "class", "info-button btn btn-outline-secondary " + Class);
        // Setting the flag inside an EventCallback makes Blazor re-render this component, which
        // then passes Show = true to the modal.
        __builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => opened = true));
        __builder.AddMarkupContent(3, "<i class=\"oi oi-info\"></i>");
        __builder.CloseElement();
        __builder.AddMarkupContent(4, "\r\n\r\n");
        __builder.OpenComponent<Modal>(5);
        __builder.AddComponentParameter(6, "Width", "66%");
        __builder.AddComponentParameter(7, "Title", Title);
        __builder.AddComponentParameter(8, "DismissButton", true);
        __builder.AddComponentParameter(9, "Show", opened);
        // Two-way binding: lets the modal write its closed state back into opened.
        __builder.AddComponentParameter(10, "ShowChanged", EventCallback.Factory.Create<bool>(this, __value => opened = __value));
        // The modal's context argument is ignored; the body is just the caller's ChildContent.
        __builder.AddAttribute(11, "ChildContent", (RenderFragment<Modal>)(context => __builder2 =>
        {
            __builder2.AddContent(12, ChildContent);
        }
        ));
        __builder.CloseComponent();

    }
}
