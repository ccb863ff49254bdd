/*
 * Axis menu control that opens or closes an AxisEditor overlay on click and passes edited values
 * upward. The editorOpen flag decides whether EditOverlay returns a fragment. ControlClicked flips
 * the flag, then calls the OnEditorToggled hook before the EditorToggled callback. Values from the
 * editor are stored first, then reported through OnValueChanged and then ValueChanged.
 */
namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;

using Microsoft.AspNetCore.Components;
using Zenvolin.VRC.OSCLink.Unity;
using System.Numerics;
using System.Threading.Tasks;

public partial class AxisMenuControl : MenuControlView<IMenuControl>
{
    /// <summary>
    /// While this is false, EditOverlay is null and no editor is rendered.
    /// </summary>
    bool editorOpen;

    /// <inheritdoc/>
    [Parameter]
    public bool Is4Axis { get; set; }
    /// <inheritdoc/>
    [Parameter]
    public Vector2 Value { get; set; }
    /// <inheritdoc/>
    [Parameter]
    public EventCallback<Vector2> ValueChanged { get; set; }
    /// <inheritdoc/>
    [Parameter]
    public EventCallback<bool> EditorToggled { get; set; }

    /// <inheritdoc/>
    protected override string? ActionIcon => Is4Axis ? Assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/BSX_GM_4_Axis.png"] : Assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/BSX_GM_2_Axis.png"];
    /// <inheritdoc/>
    protected override RenderFragment? EditOverlay => editorOpen ? builder => {
        builder.OpenComponent<AxisEditor>(0);
        // The editor is seeded with the current Value each time the overlay renders.
        builder.AddComponentParameter(1, "Value", Value);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<Vector2>(this, v => {
            // Value is stored before notifying, so the hook and the callback both see the new
            // value.
            Value = v;
            return NotifyChanged();
        }));
        builder.CloseComponent();
    } : null;

    /// <inheritdoc/>
    protected override async Task ControlClicked()
    {
        // Each click alternates the state, so a second click closes the editor.
        editorOpen = !editorOpen;
        await OnEditorToggled(editorOpen);
        await EditorToggled.InvokeAsync(editorOpen);
    }

    /// <inheritdoc cref="EditorToggled"/>
    protected virtual Task OnEditorToggled(bool opened)
    {
        return Task.CompletedTask;
    }

    /// <inheritdoc cref="ValueChanged"/>
    protected virtual Task OnValueChanged()
    {
        return Task.CompletedTask;
    }

    private async Task NotifyChanged()
    {
        await OnValueChanged();
        await ValueChanged.InvokeAsync(Value);
    }
}
