/*
 * Renders one menu control as a button holding an icon, an optional action icon, a label and two
 * overlay slots that subclasses fill by overriding the virtual members. Its View comes from the
 * MenuView that cascades itself, and through it the control reaches the MenuViewModel to resolve
 * icon resources. The click and pointer handlers do nothing here and are hooks for subclasses.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Zenvolin.Utilities.Collections;
using Zenvolin.Utilities.Formatting;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus;

/// <summary>
/// Renders the menu control based on its model.
/// </summary>
/// <typeparam name="T">The model type of the control.</typeparam>
public class MenuControlView<T>
    : ComponentBase
    where T : IMenuControl
{
    /// <summary>
    /// The <see cref="IMenuControl"/> model.
    /// </summary>
    [Parameter]
    public T? Control { get; set; }

    /// <summary>
    /// Set by the CascadingValue that MenuView wraps around its content. When it is null, Menu is
    /// null too and every icon falls back to the default image.
    /// </summary>
    [CascadingParameter]
    public MenuView? View { get; set; }

    /// <summary>
    /// A markup fragment to render within the control container.
    /// </summary>
    protected virtual RenderFragment? Overlay => null;
    protected virtual RenderFragment? EditOverlay => null;

    protected virtual string? ActionIcon => null;

    protected virtual string? Icon
    {
        get
        {
            // Cases are tried in order. A MenuControl whose Icon names a resource found in the
            // menu becomes a data URI, with the resource's Data placed after the base64 marker
            // as-is. A MenuControl with no such resource, or a folder whose Icon is null, gets the
            // default image.
            return Control switch
            {
                // Resolve icon from resource
                MenuControl ctrl
                    when Menu?.GetResource(ctrl.Icon) is { } resource =>
                    $"data:{resource.MimeType};base64,{resource.Data}",
                
                // Use icon from control
                FolderMenuControlModel { Icon: not null } folder => folder.Icon,

                // Use default icon
                _ => Assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/BSX_GM_Generic.png"]
            };
        }
    }

    /// <summary>
    /// The <see cref="MenuViewModel"/> of the current view.
    /// </summary>
    private MenuViewModel? Menu => View?.Menu;

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Recomputed whenever parameters arrive, so a new Control updates the label on the next
        // render; a null Control gives an empty label.
        label = Control?.GetMarkupName() ?? new MarkupString();
    }

    private MarkupString label;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn btn-outline-secondary menu-control");
        // Callbacks bound to this component re-render it once the handler's task completes, so
        // overrides need no StateHasChanged call.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ControlClicked));
        builder.AddAttribute(3, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerDown));
        builder.AddAttribute(4, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerUp));

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "menu-control-content");

        builder.OpenElement(7, "img");
        builder.AddAttribute(8, "class", "menu-control-icon no-select");
        builder.AddAttribute(9, "src", Icon);
        builder.AddAttribute(10, "alt");
        builder.CloseElement();

        builder.AddContent(12, Overlay);

        // The container is emitted only for a non-empty ActionIcon, so the base class never
        // renders it.
        if (!ActionIcon.IsNullOrEmpty())
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "menu-control-action_icon-container");
            builder.OpenElement(15, "img");
            builder.AddAttribute(16, "class", "no-select");
            builder.AddAttribute(17, "src", ActionIcon);
            builder.AddAttribute(18, "alt");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "menu-control-label");
        builder.AddContent(21, label);
        builder.CloseElement();

        builder.CloseElement();

        // Placed after the content div but still inside the button.
        builder.AddContent(23, EditOverlay);
        builder.CloseElement();
    }

    protected virtual Task ControlClicked() => Task.CompletedTask;
    protected virtual Task OnPointerDown() => Task.CompletedTask;
    protected virtual Task OnPointerUp() => Task.CompletedTask;
}
