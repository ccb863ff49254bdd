/*
 * Moves a dragged preset item into a given category. DragOver accepts a drop only when the dragged
 * index maps to an item in Model.Items. AcceptDrag then reassigns that item's category, appends it
 * after the category's items, saves it and reloads the model.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.App.Data;
using Zenvolin.VRC.OSCLink.App.Data.Avatars;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.Razor.Components.DragDrop;
using Zenvolin.VRC.OSCLink.Razor.Components.Presets.Inline;
using Zenvolin.VRC.OSCLink.Razor.Components.Presets.Inline.Editors;
using Zenvolin.VRC.OSCLink.Razor.Components.Presets.Inline.Views;
using Zenvolin.VRC.OSCLink.Razor.Components.Presets.Views;
using Zenvolin.VRC.OSCLink.Razor.Extensions;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets;

public partial class PresetCategoryDropArea : ComponentBase
{
    /// <summary>
    /// Label for the target: an explicit Name wins, then the category's own name, then "Unknown".
    /// </summary>
    private string TargetName => Name ?? Target?.Name ?? "Unknown";

    private string CssStyle => AdditionalAttributes.GetCssStyle("top: -5px; bottom: -5px");
    private string CssClass => AdditionalAttributes.GetCssClass("position-absolute d-block");
    
    [Parameter]
    [EditorRequired]
    public required PresetsViewModel Model { get; set; }
    
    [Parameter]
    [EditorRequired]
    public required PresetCategory Target { get; set; }

    [Parameter]
    public string? Name { get; set; }
    
    [Parameter(CaptureUnmatchedValues = true)]
    public IDictionary<string, object>? AdditionalAttributes { get; set; }
    
    [Parameter]
    public string TooltipIcon { get; set; } = "bi-arrow-right";

    [Parameter] public bool Active { get; set; } = true;
    
    private async Task AcceptDrag(DropEventArgs e)
    {
        // The drag payload is the dragged item's index in Model.Items; with no value the drop
        // changes nothing.
        var index = e.GetValue<int>();
        if (index is not {} i)
            return;
        
        var item = Model.Items[i];
        item.CategoryId = Target?.Id;
        item.Category = Target;
        // Order becomes the count of items in the target category, which places the item last;
        // with three items there, it gets Order 3.
        item.Order = await Model.GetItemCountAsync(Target?.Id);
        await Model.SaveItemsAsync(item);
        await Model.ReloadAsync();
    }
    
    private void DragOver(DropEventArgs e)
    {
        if (!e.HasValue())
            return;
        // A missing index falls back to -1, for which ElementAtOrDefault yields null, so the drop
        // is refused.
        var index = e.GetValue<int>(-1);
        var data = Model?.Items.ElementAtOrDefault(index);
        // Dropping a category onto itself is left unaccepted.
        if (Target is not null && (data as PresetCategory)?.Id == Target.Id)
            return;
        
        e.Accepted = data is not null;
    }
}
