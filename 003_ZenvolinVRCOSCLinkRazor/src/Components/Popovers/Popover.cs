/*
 * Builds the parts of a Bootstrap dropdown as components. Popover is the ul.dropdown-menu, and
 * PopoverAction, PopoverDivider and PopoverHeader are its li entries. PopoverSplitToggle is a
 * split button that renders its content right after itself, so a menu placed there becomes the
 * toggle's next sibling. Opening goes through the injected JsHelpers with a reference to the
 * rendered button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Popovers;

/// <summary>
/// The menu of a Bootstrap dropdown; its toggle (<see cref="MoreActions"/>,
/// <see cref="PopoverSplitToggle"/>) is the element before it.
/// </summary>
public class Popover : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "dropdown-menu");
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}

/// <summary>
/// A menu entry that runs <see cref="Action"/>.
/// </summary>
public class PopoverAction : ComponentBase
{
    [Parameter] public EventCallback Action { get; set; }
    [Parameter] public string? Icon { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        builder.OpenElement(1, "button");
        builder.AddAttribute(2, "type", "button");
        // A null Class leaves only a trailing space after dropdown-item.
        builder.AddAttribute(3, "class", "dropdown-item " + Class);
        // The handler wraps Action, so a click with no Action bound still completes. The
        // MouseEventArgs are not passed on.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Action.InvokeAsync()));
        // The icon's class string is used as given, and a space separates it from the text that
        // follows.
        if (Icon is not null)
        {
            builder.OpenElement(5, "i");
            builder.AddAttribute(6, "class", Icon);
            builder.CloseElement();
            builder.AddContent(7, " ");
        }
        builder.AddContent(8, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}

public class PopoverDivider : ComponentBase
{
    /// <summary>
    /// Written as one markup block because it takes no parameters.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
        => builder.AddMarkupContent(0, "<li><hr class=\"dropdown-divider\"></li>");
}

public class PopoverHeader : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        builder.OpenElement(1, "h6");
        builder.AddAttribute(2, "class", "dropdown-header");
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}

/// <summary>
/// The split half of a button group that opens the <see cref="Popover"/> given as its content.
/// </summary>
public class PopoverSplitToggle : ComponentBase
{
    [Inject] private JsHelpers Js { get; set; } = null!;

    [Parameter] public string? Class { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Set by the element reference capture during render. Toggle uses it, which relies on the
    /// button having been rendered before it is clicked.
    /// </summary>
    private ElementReference element;

    /// <summary>
    /// Asks the JS helper to toggle the dropdown of the captured button, with the placement
    /// bottom-end.
    /// </summary>
    private async Task Toggle() => await Js.Dropdowns(element, "toggle", "bottom-end");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "btn dropdown-toggle dropdown-toggle-split " + Class);
        // Always rendered as false, because this component keeps no open state of its own.
        builder.AddAttribute(3, "aria-expanded", "false");
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        builder.AddElementReferenceCapture(5, x => element = x);
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "visually-hidden");
        builder.AddContent(8, "Toggle dropdown");
        builder.CloseElement();
        builder.CloseElement();
        // The content is rendered after the button as its sibling, not inside it, which is where
        // the menu has to sit relative to its toggle.
        builder.AddContent(9, ChildContent);
    }
}
