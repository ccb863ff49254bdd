/*
 * Shows the blacklist rules of the entry open in the cascaded PresetSettingsView as a draggable,
 * editable list, followed by the rules of inherited entries. Reorders, row edits and confirmed
 * deletes change Settings.Blacklist in place and then call SaveSettings. SaveSettings persists the
 * whole entry through PresetsService and hands it back to the parent. Each inherited group's
 * header binds SettingsId to a QueryNavLink.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.Razor.Components;
using Zenvolin.VRC.OSCLink.Razor.Components.Lists;
using Zenvolin.VRC.OSCLink.Razor.Components.Modals;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.App.Services.Presets;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets.Settings;
public partial class PresetSettingsView_Blacklist : ComponentBase
{
    [Inject] private PresetsService Service { get; set; }

    /// <summary>
    /// Assigned by the reference capture during render, so it is null until the first render
    /// completes.
    /// </summary>
    private ConfirmPrompt<PresetsBlacklistItem> deletePrompt;

    /// <summary>
    /// Supplied by the fixed CascadingValue in PresetSettingsView; the model and the open entry
    /// both come from it.
    /// </summary>
    [CascadingParameter] public required PresetSettingsView Parent { get; set; }
    private PresetsViewModel Model => Parent.Model;
    /// <summary>
    /// Writes go through the parent's setter, which caches the entry and reopens the modal on its
    /// Id.
    /// </summary>
    private PresetSettings Settings { get => Parent.Settings; set => Parent.Settings = value; }

    /// <summary>
    /// The setter switches to the entry with that Id, and First throws if no entry has it.
    /// </summary>
    public int SettingsId { get => Settings.Id; set => Settings = Model.Settings.First(x => x.Id == value); }
    /// <summary>
    /// Entries that come before the current one in Model.Settings, nearest first. Example: with
    /// [Global, Avatar, Category] open on Category, reversing gives [Category, Avatar, Global].
    /// SkipWhile stops at Category, and Skip(1) leaves [Avatar, Global]. If Global is open, or an
    /// entry not in the list, the result is empty.
    /// </summary>
    private IEnumerable<PresetSettings> Inherited => Model.Settings.AsEnumerable().Reverse().SkipWhile(x => x != Settings).Skip(1);

    private async Task Rearranged(ListReorderedEventArgs e)
    {
        Settings.Blacklist.Rearrange(e.OldIndex, e.NewIndex);
        await SaveSettings();
    }
    /// <summary>
    /// Settings is read once before the await, so the same object is saved and handed back even if
    /// the selection moves meanwhile.
    /// </summary>
    private async Task SaveSettings()
    {
        // Storing a new entry gives it an Id; handing it back keeps the modal on it.
        var settings = Settings;
        await Service.SaveSettingsAsync(settings);
        Settings = settings;
    }
    /// <summary>
    /// A new rule copies the last one with a with-expression, so it starts with the same property
    /// values; an empty list gets a default rule. The copy is saved immediately.
    /// </summary>
    private async Task OnNewRule()
    {
        var last = Settings.Blacklist.LastOrDefault();
        Settings.Blacklist.Add(last == null ? new() : last with { });
        await SaveSettings();
    }
    /// <summary>
    /// Nothing is saved if the prompt is declined or the item is no longer in the list.
    /// </summary>
    private async Task OnDeleteRule(PresetsBlacklistItem item)
    {
        if (!await deletePrompt.Prompt(item))
            return;

        if (!Settings.Blacklist.Remove(item))
            return;

        await SaveSettings();
    }

    /// <summary>
    /// Unlike OnNewRule, this does not save the blank rule. It reaches PresetsService with the next
    /// save from a reorder, edit or delete.
    /// </summary>
    private void NewRule()
    {
        Settings.Blacklist.Add(new());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-3 py-3");

        builder.OpenElement(2, "div");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-flex col justify-content-between align-items-center");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "align-items-center d-flex gap-2");
        builder.AddMarkupContent(7, "<h4>Rules</h4>\r\n                ");
        builder.OpenComponent<BlacklistInfo>(8);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n            ");
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "btn btn-sm btn-primary");
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(NewRule)));
        builder.AddContent(13, "+ Add rule");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n\r\n        ");

        builder.OpenComponent<DraggableList<PresetsBlacklistItem>>(15);
        builder.AddComponentParameter(16, "Class", "d-flex flex-column gap-2");
        builder.AddComponentParameter(17, "Items", Settings.Blacklist);
        builder.AddComponentParameter(18, "Reordered", EventCallback.Factory.Create<ListReorderedEventArgs>(this, new Func<ListReorderedEventArgs, Task>(Rearranged)));
        // The context tuple is (index, item), and only the item is passed on.
        builder.AddComponentParameter(19, "ChildContent", (RenderFragment<(int, PresetsBlacklistItem)>)(context => row =>
        {
            row.OpenElement(20, "div");
            row.AddAttribute(21, "class", "d-flex");
            row.AddMarkupContent(22, "<div class=\"drag-handle pe-2\"></div>\r\n                ");
            row.OpenComponent<PresetsBlacklistItemView>(23);
            row.AddComponentParameter(24, "Class", "flex-grow-1");
            row.AddComponentParameter(25, "Item", context.Item2);
            // Any change to a row saves the whole entry; the changed item itself is ignored.
            row.AddComponentParameter(26, "Changed", EventCallback.Factory.Create<PresetsBlacklistItem>(this, new Func<Task>(SaveSettings)));
            row.AddComponentParameter(27, "Delete", EventCallback.Factory.Create<PresetsBlacklistItem>(this, new Func<PresetsBlacklistItem, Task>(OnDeleteRule)));
            row.CloseComponent();
            row.CloseElement();
        }));
        builder.CloseComponent();

        if (!Settings.Blacklist.Any())
            builder.AddMarkupContent(28, "<span class=\"text-secondary small\">No rules</span>");
        builder.CloseElement();

        // The section appears only if at least one inherited entry has rules, and entries without
        // rules are skipped inside it.
        if (Inherited.Any(x => x.Blacklist.Any()))
        {
            builder.AddMarkupContent(29, "<div class=\"divider\"></div>");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "d-flex row gap-2");
            builder.AddMarkupContent(32, "<h5>Inherited rules</h5>");
            foreach (var settings in Inherited)
            {
                if (!settings.Blacklist.Any())
                    continue;

                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "card p-2 gap-2");
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "text-secondary small");
                builder.AddMarkupContent(37, "\r\n                        From \r\n                        ");
                // Param is two-way bound to SettingsId, so a ParamChanged from this link switches
                // the modal to the entry with that Id.
                builder.OpenComponent<QueryNavLink<int>>(38);
                builder.AddComponentParameter(39, "Value", settings.Id);
                builder.AddComponentParameter(40, "Param", SettingsId);
                builder.AddComponentParameter(41, "ParamChanged", EventCallback.Factory.Create<int>(this, value => SettingsId = value));
                builder.AddComponentParameter(42, "ParamExpression", (Expression<Func<int>>)(() => SettingsId));
                builder.AddComponentParameter(43, "ChildContent", (RenderFragment)(link => link.AddContent(44, Parent.GetSettingsLabel(settings))));
                builder.CloseComponent();
                builder.CloseElement();

                foreach (var item in settings.Blacklist)
                {
                    // Inherited rules get no Changed or Delete callback, unlike the rows of the
                    // open entry.
                    builder.OpenComponent<PresetsBlacklistItemView>(45);
                    builder.AddComponentParameter(46, "Item", item);
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(47, "\r\n\r\n");

        builder.OpenComponent<ConfirmPrompt<PresetsBlacklistItem>>(48);
        builder.AddComponentParameter(49, "Title", "Are you sure you want to delete this item?");
        builder.AddAttribute(50, "ChildContent", (RenderFragment<PresetsBlacklistItem>)(item => prompt =>
        {
            prompt.OpenComponent<PresetsBlacklistItemView>(51);
            prompt.AddComponentParameter(52, "Item", item);
            prompt.CloseComponent();
        }));
        // Captures the prompt instance that OnDeleteRule awaits.
        builder.AddComponentReferenceCapture(53, value => deletePrompt = (ConfirmPrompt<PresetsBlacklistItem>)value);
        builder.CloseComponent();
    }
}
