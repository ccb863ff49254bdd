/*
 * Toggle button that mutes or unmutes by sending a sequence of writes to the /input/Voice input,
 * then publishing the chosen state to the state hub at /osc-link/muted. On init it reads that
 * state and subscribes to hub updates, so changes made elsewhere refresh the button, and Dispose
 * removes the subscription. Toggling passes the new Value to WriteMuted, which reads the MuteSelf
 * avatar parameter to decide how many writes to send.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.Controls;

public class MuteMenuControl : ButtonMenuControl, IDisposable
{
    [Inject] ExpressionsParameterHelper Helper { get; set; }
    [Inject] StateHubClient StateClient { get; set; }

    private const string StateAddress = "/osc-link/muted";
    private const string InputAddress = "/input/Voice";
    private const string MuteSelfAddress = "/avatar/parameters/MuteSelf";

    /// <inheritdoc />
    public override bool IsToggle
    {
        // The setter discards any assigned value, so the button always behaves as a toggle.
        get => true;
        set {}
    }
    
    /// <inheritdoc />
    protected override string Icon => Assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/BSX_GM_MuteSelf.png"];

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

    private void OnPropertyUpdated(StatePropertyUpdateModel model, StatePropertyUpdateType _)
    {
        // Updates to any path other than the muted state are ignored, and Value is re-read through
        // Helper rather than taken from the model.
        if(model.Path != StateAddress)
            return;
        
        Value = GetState();
        
        // InvokeAsync runs StateHasChanged on the component's dispatcher, whatever thread raised
        // the event.
        InvokeAsync(StateHasChanged);
    }

    /// <inheritdoc />
    protected override async Task OnValueChanged()
    {
        await WriteMuted(Value);
    }

    private async Task WriteMuted(bool state)
    {
        // When the hub isn't joined, nothing is written and no state is published.
        if(!StateClient.Joined)
            return;
        
        var muteState = GetMuteState();

        // Traced: muting while MuteSelf is true writes false, true, false, then true, and unmuting
        // while it is true writes false, true, then false. With MuteSelf false, each branch writes
        // only its final value, and consecutive writes are 25 ms apart.
        if (state)
        {
            if (muteState)
            {
                await Helper.WriteAsync(InputAddress, false);
                await Delay();
                
                await Helper.WriteAsync(InputAddress, true);
                await Delay();
                
                await Helper.WriteAsync(InputAddress, false);
                await Delay();
            }
            
            await Helper.WriteAsync(InputAddress, true);
        }
        else
        {
            if (muteState)
            {
                await Helper.WriteAsync(InputAddress, false);
                await Delay();
                
                await Helper.WriteAsync(InputAddress, true);
                await Delay();
            }
            
            await Helper.WriteAsync(InputAddress, false);
        }

        // The requested state is published only after all input writes have finished.
        await StateClient.UpdateStateProperty(new()
        {
            Path = StateAddress,
            OscType = "T",
            Value = new object[] { state },
            Write = false
        });
    }

    private static Task Delay()
        => Task.Delay(25);
    
    private bool GetState()
        => Helper.ReadBool(StateAddress) ?? false;

    private bool GetMuteState()
        => Helper.ReadBool(MuteSelfAddress) ?? false;

    /// <inheritdoc />
    public void Dispose()
    {
        // Without this, the hub client keeps invoking the handler on a disposed component.
        StateClient.StatePropertyUpdated -= OnPropertyUpdated;
    }
}
