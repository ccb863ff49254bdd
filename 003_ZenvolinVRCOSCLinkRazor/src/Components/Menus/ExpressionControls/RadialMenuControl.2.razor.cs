/*
 * A menu control for a 0-1 radial value that shows its percentage as an overlay. Clicking the
 * control toggles a RadialEditor in the edit overlay. Values chosen in the editor update Value
 * here and are forwarded through ValueChanged, and each open or close is reported through
 * EditorToggled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Zenvolin.VRC.OSCLink.Unity;
using System.Numerics;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;

public class RadialMenuControl : MenuControlView<IMenuControl> {
    private bool editorOpen = false;

    [Parameter]
    public float Value { get; set; }

    [Parameter]
    public EventCallback<float> ValueChanged { get; set; }

    [Parameter]
    public EventCallback<bool> EditorToggled { get; set; }

    protected override string ActionIcon =>
        Assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/BSX_GM_Radial.png"];

    protected override RenderFragment? Overlay => (__builder2) => {
        __builder2.OpenElement(0, "div");
        __builder2.AddAttribute(1, "class", "menu-control-radial-overlay no-select");
        // The P0 format shows 0.25 as 25 percent, rounded to a whole number and formatted by the
        // current culture.
        __builder2.AddContent(2, (string)$"{Value:P0}");
        __builder2.CloseElement();
    };

    /// <summary>
    /// Returns null while the editor is closed, so no editor is rendered.
    /// </summary>
    protected override RenderFragment? EditOverlay => editorOpen
        ? (__builder2) => {
            __builder2.OpenComponent<RadialEditor>(3);
            __builder2.AddComponentParameter(4, "Value", Value);
            __builder2.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<float>(this, async __value => {
                // Stored locally before raising ValueChanged, so this control's overlay shows the
                // edited value.
                Value = __value;
                await ValueChanged.InvokeAsync(Value);
            }));
            __builder2.CloseComponent();
        }
        : null;

    protected override async Task ControlClicked() {
        // Each click flips the state, so a second click closes the editor.
        editorOpen = !editorOpen;
        await EditorToggled.InvokeAsync(editorOpen);
    }
}
