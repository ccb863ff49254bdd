/*
 * Renders only the literal text "Appearance", with no markup, parameters or state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets.Settings;

public class PresetSettingsView_Appearance : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, "Appearance");
    }
}
