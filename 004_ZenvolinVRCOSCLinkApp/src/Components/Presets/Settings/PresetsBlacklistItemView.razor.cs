/*
 * Renders one blacklist rule as a row: a select for the rule type (Menu or Parameter), whose
 * border colour follows the type, a monospace text input for the pattern and, when Delete is
 * bound, a popover with a single delete action. Both edits write straight into the Item instance
 * and then raise Changed through OnChanged with that same object. Both controls are disabled when
 * no Changed delegate is bound. A null Item renders nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.Razor.Components;
using Zenvolin.VRC.OSCLink.Razor.Components.Popovers;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets.Settings;

public class PresetsBlacklistItemView : ComponentBase
{
    [EditorRequired] [Parameter] public PresetsBlacklistItem? Item { get; set; }
    [Parameter] public EventCallback<PresetsBlacklistItem> Changed { get; set; }
    [Parameter] public EventCallback<PresetsBlacklistItem> Delete { get; set; }
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Parameter gives a primary-tinted border and Menu an info-tinted one; a null Item or any
    /// other value gives an empty string, so the select keeps its plain styling.
    /// </summary>
    private string SelectClass => Item?.Type switch
    {
        PresetBlacklistItemType.Parameter => "border-primary-subtle",
        PresetBlacklistItemType.Menu => "border-info-subtle",
        _ => ""
    };

    /// <summary>
    /// Without a Changed listener the controls are locked, because edits change Item in place and
    /// nothing else would report them.
    /// </summary>
    private bool Disabled => !Changed.HasDelegate;

    /// <summary>
    /// Passes the Item that was just changed, so the parent gets the edited rule itself rather than
    /// a separate value.
    /// </summary>
    private async Task OnChanged()
        => await Changed.InvokeAsync(Item);

    private async Task OnDelete()
        => await Delete.InvokeAsync(Item);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning early leaves the render tree empty, so a null Item shows no row at all.
        if (Item == null) return;

        builder.OpenElement(0, "div");
        // Caller classes are appended after the base layout; a null Class just leaves a trailing
        // space.
        builder.AddAttribute(1, "class", $"d-flex gap-2 {Class}");
        
        {
            builder.OpenElement(2, "select");
            builder.AddAttribute(3, "class", $"form-select w-auto {SelectClass}");
            builder.AddAttribute(4, "name", "blacklist-item-type");
            builder.AddAttribute(5, "disabled", Disabled);
            // FormatValue turns the enum into its text form, so the option with the same text is
            // shown as selected.
            builder.AddAttribute(6, "value", BindConverter.FormatValue(Item.Type));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder<PresetBlacklistItemType>(this, async __value =>
            {
                Item.Type = __value;
                await OnChanged();
            }, Item.Type));
            // Tells the renderer that the onchange handler keeps the value attribute up to date,
            // so the select follows what the user picked.
            builder.SetUpdatesAttributeName("value");
        
            builder.OpenElement(8, "option");
            // The enum value renders as its name, the same text FormatValue produces above, which
            // lets the current type preselect the right option.
            builder.AddAttribute(9, "value", PresetBlacklistItemType.Menu);
            builder.AddContent(10, "Menu");
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n        ");
            builder.OpenElement(12, "option");
            builder.AddAttribute(13, "value", PresetBlacklistItemType.Parameter);
            builder.AddContent(14, "Parameter");
            builder.CloseElement();

            builder.CloseElement(); // <select/>
        }
        builder.AddMarkupContent(15, "\r\n    \r\n    ");
        builder.OpenComponent<InputText2>(16);
        builder.AddComponentParameter(17, "class", (object) "form-control flex-grow-1 font-monospace");
        builder.AddComponentParameter(18, "name", (object) "blacklist-item-expression");
        builder.AddComponentParameter(19, "spellcheck", (object) "false");
        builder.AddComponentParameter(20, "disabled", (object) Disabled);
        builder.AddComponentParameter(21, "Value", (object) Item.Expression);
        // The expression text is stored on Item before OnChanged runs, so the parent sees the new
        // pattern.
        builder.AddComponentParameter(22, "ValueChanged", (object) EventCallback.Factory.Create<string>((object) this, async __value =>
        {
            Item.Expression = __value;
            await OnChanged();
        }));
        builder.AddComponentParameter(23, "ValueExpression", (object) (System.Linq.Expressions.Expression<Func<string>>) (() => Item.Expression));
        builder.CloseComponent();
        // The popover exists only to hold Delete, so without a Delete handler it is left out
        // entirely.
        if (Delete.HasDelegate)
        {
            builder.OpenComponent(24, typeof(MoreActions));
            builder.AddAttribute(25, "ChildContent", (RenderFragment) (builder2 =>
            {
                builder2.OpenComponent(26, typeof(PopoverAction));
                builder2.AddComponentParameter(27, "Action", (object) EventCallback.Factory.Create(this, OnDelete));
                builder2.AddComponentParameter(28, "Icon", (object) "oi oi-trash");
                builder2.AddComponentParameter(29, "Class", (object) "text-danger");
                builder2.AddAttribute(30, "ChildContent", (RenderFragment) (builder3 => builder3.AddContent(31, "Delete")));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
