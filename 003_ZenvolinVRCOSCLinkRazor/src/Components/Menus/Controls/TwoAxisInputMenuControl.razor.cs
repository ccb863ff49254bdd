/*
 * Two-axis control that mirrors a Vector2 onto two float inputs named by AddressHorizontal and
 * AddressVertical, which subclasses override. On init it reads both floats, treating missing ones
 * as 0, and it re-reads them whenever the hub reports a change to either path. Edits write X then
 * Y, and both closing the editor and disposing write zero to both axes.
 */
using System;
using System.Numerics;
using System.Threading.Tasks;
using Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.Controls;

public class TwoAxisInputMenuControl : AxisMenuControl, IDisposable
{
    [Inject] ExpressionsParameterHelper Helper { get; set; }
    [Inject] StateHubClient StateClient { get; set; }

    /// <inheritdoc />
    protected override string Icon => Assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/BSX_GM_2_Axis.png"];

    /// <summary>
    /// Empty by default, so the base class writes to an empty path unless a subclass overrides both
    /// addresses.
    /// </summary>
    protected virtual string AddressHorizontal { get; } = "";

    protected virtual string AddressVertical { get; } = "";

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        base.BuildRenderTree(builder);
    }
    
    /// <inheritdoc />
    protected override void OnInitialized()
    {
        Value = GetState();
        StateClient.StatePropertyUpdated += OnPropertyUpdated;
    }

    private void OnPropertyUpdated(StatePropertyUpdateModel model, StatePropertyUpdateType b)
    {
        if(model.Path != AddressHorizontal && model.Path != AddressVertical)
            return;
        
        Value = GetState();
        
        InvokeAsync(StateHasChanged);
    }

    /// <inheritdoc />
    protected override async Task OnEditorToggled(bool opened)
    {
        // Opening the editor writes nothing; only closing it resets both axes to zero.
        if (opened)
            return;
        
        await WriteState(Vector2.Zero);
    }

    /// <inheritdoc />
    protected override async Task OnValueChanged()
    {
        await WriteState(Value);
    }

    /// <summary>
    /// The writes are awaited in sequence, so the horizontal write completes before the vertical
    /// one starts.
    /// </summary>
    private async Task WriteState(Vector2 state)
    {
        await Helper.WriteAsync(AddressHorizontal, state.X);
        await Helper.WriteAsync(AddressVertical, state.Y);
    }

    private Vector2 GetState()
        => new(Helper.ReadFloat(AddressHorizontal) ?? 0, Helper.ReadFloat(AddressVertical) ?? 0);

    /// <inheritdoc />
    public void Dispose()
    {
        StateClient.StatePropertyUpdated -= OnPropertyUpdated;
        WriteState(Vector2.Zero);
    }
}
