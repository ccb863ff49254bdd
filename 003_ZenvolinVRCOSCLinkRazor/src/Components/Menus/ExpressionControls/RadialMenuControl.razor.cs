/*
 * Menu control that shows Value as a percentage and opens a RadialEditor when clicked.
 * ControlClicked flips editorOpen and reports the new state through EditorToggled. EditOverlay
 * returns the editor fragment only while it is open and null otherwise. Changes from the editor
 * are stored in Value and passed on through ValueChanged.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;

public class RadialMenuControl : MenuControlView<IMenuControl>
{
    private bool editorOpen;

    [Parameter] public float Value { get; set; }
    [Parameter] public EventCallback<float> ValueChanged { get; set; }
    [Parameter] public EventCallback<bool> EditorToggled { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        base.BuildRenderTree(builder);
    }
    
    /// <inheritdoc />
    protected override string ActionIcon => Assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/BSX_GM_Radial.png"];

    /// <inheritdoc />
    protected override RenderFragment Overlay => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "menu-control-radial-overlay no-select");
        builder.AddContent(2, $"{Value:P0}");
        builder.CloseElement();
    };

    /// <inheritdoc />
    protected override RenderFragment? EditOverlay =>
        editorOpen ? builder =>
        {
            builder.OpenComponent<RadialEditor>(3);
            builder.AddComponentParameter(4, "Value", Value);
            // Value is set before ValueChanged fires, so the overlay and editor show the new
            // number on the next render even if the parent passes nothing back.
            builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<float>(this, async e =>
            {
                Value = e;
                await ValueChanged.InvokeAsync(Value);
            }));
            builder.CloseComponent();
        } : null;

    /// <inheritdoc />
    protected override async Task ControlClicked()
    {
        editorOpen = !editorOpen;
        await EditorToggled.InvokeAsync(editorOpen);
    }
}
