/*
 * A joystick-style control that maps a Vector2 onto two float input addresses supplied by
 * subclasses. It reads its initial value from the helper and refreshes when the hub reports either
 * address. Each value change writes both axes. When the editor closes, and again on Dispose, it
 * writes zero so the input is not left held.
 */
using Microsoft.AspNetCore.Components;
using Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Shared;
using System.Numerics;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.Controls;

public class TwoAxisInputMenuControl : AxisMenuControl, IDisposable {

    [Inject]
    private ExpressionsParameterHelper Helper { get; set; } = null!;
    [Inject]
    private StateHubClient StateClient { get; set; } = null!;

    /// <summary>
    /// Empty here; subclasses override both addresses to choose which inputs are driven.
    /// </summary>
    protected virtual string AddressHorizontal => "";
    protected virtual string AddressVertical => "";
    protected override string Icon => Assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/BSX_GM_2_Axis.png"];

    protected override void OnInitialized() {
        Value = GetState();
        StateClient.StatePropertyUpdated += OnPropertyUpdated;
    }

    private void OnPropertyUpdated(StatePropertyUpdateModel model, StatePropertyUpdateType _) {
        // An update to either axis re-reads both, so the Vector2 stays consistent.
        if (model.Path != AddressHorizontal && model.Path != AddressVertical) {
            return;
        }

        Value = GetState();
        InvokeAsync(StateHasChanged);
    }

    protected override async Task OnEditorToggled(bool opened) {
        // Reset the movement when releasing.
        if (opened) {
            return;
        }

        await WriteState(Vector2.Zero);
    }

    protected override async Task OnValueChanged() {
        await WriteState(Value);
    }

    private async Task WriteState(Vector2 state) {
        // The horizontal write is awaited before the vertical one starts.
        await Helper.WriteAsync(AddressHorizontal, state.X);
        await Helper.WriteAsync(AddressVertical, state.Y);
    }

    private Vector2 GetState() {
        // An axis with no reading counts as 0.
        return new (Helper.ReadFloat(AddressHorizontal) ?? 0.0f, Helper.ReadFloat(AddressVertical) ?? 0.0f);
    }

    public void Dispose() {
        StateClient.StatePropertyUpdated -= OnPropertyUpdated;
        WriteState(Vector2.Zero); // don't await, it isn't safe to do so here.
    }
}
