/*
 * Renders a drop target that moves a dragged preset item into one category. The drag payload is
 * read as an int index into Model.Items. DragOver accepts it only when that index names an item
 * that is not the target category itself. While a drag is accepted, the context fragment shows a
 * "Move X into Y" tooltip, and AcceptDrag reassigns the item to Target, saves it and reloads the
 * model. Nothing is rendered without a Model or when Active is false.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.Razor.Components.DragDrop;
using Zenvolin.VRC.OSCLink.Razor.Extensions;
using DropEventArgs = Zenvolin.VRC.OSCLink.Razor.Components.DragDrop.DropEventArgs;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets;

public class PresetCategoryDropArea : ComponentBase
{
    [Parameter]
    public string TooltipIcon { get; set; } = "bi-arrow-right";

    [Parameter, EditorRequired]
    public PresetsViewModel? Model { get; set; }

    [Parameter, EditorRequired]
    public PresetCategory? Target { get; set; }
    /// <summary>
    /// The Name parameter takes precedence over Target's own name; with neither set, the tooltip
    /// says "Unknown".
    /// </summary>
    private string TargetName => Name ?? Target?.Name ?? "Unknown";

    private string CssStyle => AdditionalAttributes.Style("top: -5px; bottom: -5px");
    private string CssClass => AdditionalAttributes.Class("position-absolute d-block");
    
    [Parameter]
    public string? Name { get; set; }

    [Parameter]
    public bool Active { get; set; } = true;

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    private async Task AcceptDrag(DropEventArgs e)
    {
        var index = e.GetValue<int>();
        // A drop carrying no value ends here with nothing changed.
        if (index is not { } i) return;
        
        // Model! is safe to use here because BuildRenderTree renders no drop area without a Model.
        // A null Target leaves the item with a null CategoryId.
        var item = Model!.Items[i];
        item.CategoryId = Target?.Id;
        item.Category = null;
        // Order is taken from the target's count before this item is saved there, so a reported
        // count of three gives the moved item 3.
        item.Order = await Model.GetItemCountAsync(Target?.Id);
        await Model.SaveAsync(item);
        await Model.ReloadAsync();
    }

    private void DragOver(DropEventArgs e)
    {
        if (!e.HasValue()) return;

        // The -1 fallback makes ElementAtOrDefault return null, so an unreadable index is never
        // accepted.
        var index = e.GetValue<int>(-1);
        var item = Model?.Items.ElementAtOrDefault(index);

        // A category dragged onto itself returns early and leaves Accepted as it was.
        if (Target is not null && (item as PresetCategory)?.Id == Target.Id)
            return;
        
        e.Accepted = item is not null;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Model is null || !Active) return;

        __builder.OpenComponent<DropArea>(0);
        __builder.AddComponentParameter(1, "Tags", "preset-item");
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        __builder.AddComponentParameter(3, "style", CssStyle);
        __builder.AddComponentParameter(4, "class", CssClass);
        __builder.AddComponentParameter(5, "OnDragOver", EventCallback.Factory.Create<DropEventArgs>(this, DragOver));
        __builder.AddComponentParameter(6, "OnDragEnd", EventCallback.Factory.Create<DropEventArgs>(this, AcceptDrag));
        __builder.AddAttribute(7, "WithContext", (RenderFragment<DropEventArgs>)(e => __builder2 =>
        {
            // The tooltip appears only for drags that DragOver accepted.
            if (e?.Accepted != true) return;

            var index = e.GetValue<int>(-1);
            var name = Model.Items.ElementAtOrDefault(index)?.Name ?? "Unknown";

            __builder2.OpenElement(8, "span");
            __builder2.AddAttribute(9, "class", "card shadow badge drop-tooltip position-fixed");
            __builder2.AddAttribute(10, "style", e.AsFixedOffsets);
            __builder2.OpenElement(11, "i");
            __builder2.AddAttribute(12, "class", "bi " + TooltipIcon);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(13, "\r\n                Move ");
            __builder2.OpenElement(14, "u");
            __builder2.AddContent(15, name);
            __builder2.CloseElement();
            __builder2.AddContent(16, " into ");
            __builder2.OpenElement(17, "u");
            __builder2.AddContent(18, TargetName);
            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }
}
