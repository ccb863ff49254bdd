/*
 * A toggle button that mirrors and drives a mute state kept in the state hub at /osc-link/muted.
 * It reads the state on init and subscribes to hub updates to refresh when that path changes;
 * Dispose unsubscribes. On a toggle, if the avatar's MuteSelf reads true, it first pulses the
 * Voice input with short delays. It then writes the requested state to Voice and publishes that
 * state to the hub as a single boolean.
 */
using Microsoft.AspNetCore.Components;
using Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.Controls;

public class MuteMenuControl : ButtonMenuControl, IDisposable {
    private const string StateAddress = $"/osc-link/muted";
    private const string InputAddress = $"/input/Voice";
    private const string MuteSelfAddress = $"/avatar/parameters/MuteSelf";

    [Inject]
    private ExpressionsParameterHelper Helper { get; set; } = null!;
    [Inject]
    private StateHubClient StateClient { get; set; } = null!;

    /// <summary>
    /// The setter discards input, so this control always behaves as a toggle.
    /// </summary>
    public override bool IsToggle { get => true; set { } }
    protected override string Icon => Assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/BSX_GM_MuteSelf.png"];

    protected override void OnInitialized() {
        Value = GetState();
        StateClient.StatePropertyUpdated += OnPropertyUpdated;
    }

    /// <summary>
    /// Only updates for the mute state path refresh the button; StateHasChanged is routed through
    /// InvokeAsync so it runs on the renderer's dispatcher.
    /// </summary>
    private void OnPropertyUpdated(StatePropertyUpdateModel model, StatePropertyUpdateType b) {
        if (model.Path != StateAddress) {
            return;
        }

        Value = GetState();
        InvokeAsync(StateHasChanged);
    }

    protected override async Task OnValueChanged() {
        await WriteMuted(Value);
    }

    private async Task WriteMuted(bool state) {
        // While not joined, nothing is written to Voice and the hub state is left unchanged.
        if(!StateClient.Joined)
            return;

        // A missing MuteSelf reading counts as not muted, which skips both pulse sequences.
        bool wasMuted = GetMuteState();

        // If enabled and the mic is already set to muted, make sure VRC picks it up.
        if(state && wasMuted) {
            await Helper.WriteAsync(InputAddress, false);
            await Delay();
            await Helper.WriteAsync(InputAddress, true);
            await Delay();
            await Helper.WriteAsync(InputAddress, false);
            await Delay();
        }
        // If disabled while the mic is forcibly muted, we need to write it twice as well to prevent the avatar
        // from deleting it when we set the mic back to enabled.
        else if (!state && wasMuted) {
            await Helper.WriteAsync(InputAddress, false);
            await Delay();
            await Helper.WriteAsync(InputAddress, true);
            await Delay();
        }

        // Whatever pulses ran, Voice ends at the requested state.
        await Helper.WriteAsync(InputAddress, state);

        await StateClient.UpdateStateProperty(new StatePropertyUpdateModel() {
            Path = StateAddress,
            OscType = "T",
            Value = [state],
            Write = false,
        });
    }

    /// <summary>
    /// Spacing of 25 ms between the pulse writes.
    /// </summary>
    private static Task Delay() => Task.Delay(25);

    private bool GetState() {
        // A missing state reading counts as not muted.
        return Helper.ReadBool(StateAddress) ?? false;
    }

    private bool GetMuteState() {
        return Helper.ReadBool(MuteSelfAddress) ?? false;
    }

    public void Dispose() {
        StateClient.StatePropertyUpdated -= OnPropertyUpdated;
    }
}
