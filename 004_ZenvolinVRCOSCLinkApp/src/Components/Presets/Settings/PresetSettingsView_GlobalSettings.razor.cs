/*
 * Renders the plain text "Global settings", with no markup, parameters or state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets.Settings;
public partial class PresetSettingsView_GlobalSettings : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, "Global settings");
    }
}
