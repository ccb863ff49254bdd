/*
 * Renders one blacklist rule, tints its border by rule type, and passes the same item back to the
 * parent through the Changed or Delete callbacks.
 */
using Microsoft.AspNetCore.Components;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.Razor.Components;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets;

public partial class PresetsBlacklistItemView
{
    [EditorRequired]
    [Parameter]
    public PresetsBlacklistItem? Item { get; set; }

    [Parameter]
    public EventCallback<PresetsBlacklistItem> Changed { get; set; }

    [Parameter]
    public EventCallback<PresetsBlacklistItem> Delete { get; set; }

    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// A null item or an unlisted type gets no border class.
    /// </summary>
    private string SelectClass => Item?.Type switch
    {
        PresetBlacklistItemType.Parameter => "border-primary-subtle",
        PresetBlacklistItemType.Menu      => "border-info-subtle",
        _                                 => "",
    };
    
    /// <summary>
    /// Editing is disabled when the parent gives no Changed handler, which makes the view
    /// read-only.
    /// </summary>
    private bool Disabled => !Changed.HasDelegate;

    private async Task OnChanged() => await Changed.InvokeAsync(Item!);

    private async Task OnDelete() => await Delete.InvokeAsync(Item!);
}
