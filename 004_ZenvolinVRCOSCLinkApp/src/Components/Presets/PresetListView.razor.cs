/*
 * Renders and drives the presets page for the avatar currently loaded through the OSC server,
 * building its markup by hand in BuildRenderTree. OnInitialized creates the view model first, and
 * OnParametersSetAsync then navigates it to the CategoryId folder. When the server is toggled, the
 * component subscribes to avatar and menu changes. An avatar change re-targets the model,
 * navigates again, backfills missing parameters into stored presets and re-renders. UI callbacks
 * for saving, applying, overwriting, deleting, importing, reordering and reparenting all go
 * through the model or PresetsService. Delete and overwrite wait on one of three confirm prompts,
 * whose references are captured during rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.App.Services.Osc;
using Zenvolin.VRC.OSCLink.App.Services.Presets;
using Zenvolin.VRC.OSCLink.Razor.Components;
using Zenvolin.VRC.OSCLink.Razor.Components.Breadcrumbs;
using Zenvolin.VRC.OSCLink.Razor.Components.DragDrop;
using Zenvolin.VRC.OSCLink.Razor.Components.Lists;
using Zenvolin.VRC.OSCLink.Razor.Components.Modals;
using Zenvolin.VRC.OSCLink.Razor.Components.Popovers;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;
using Zenvolin.VRC.OSCLink.Unity;
using Zenvolin.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zenvolin.VRC.OSCLink.App.Components.Presets.Settings;
using Zenvolin.VRC.OSCLink.Shared;
using Toast = Zenvolin.VRC.OSCLink.Razor.Services.Js.Toast;
using DropEventArgs = Zenvolin.VRC.OSCLink.Razor.Components.DragDrop.DropEventArgs;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets;

public class PresetListView : DisposableComponent
{
    /// <summary>
    /// Assigned in OnInitialized and stays null until then, so every handler and render relies on
    /// initialization having run first.
    /// </summary>
    private PresetsViewModel Model { get; set; } = null!;
    /// <summary>
    /// Read live on every render; it is null whenever the server is stopped, which lets
    /// OnMenuLoaded just re-render without storing anything.
    /// </summary>
    private MenuDescriptor? Menu => OscServer.Server?.Sync.StateClient.Menu.Value;
    private string? AvatarName => OscServer.Server?.Sync.StateClient.Session?.State.AvatarName;

    /// <summary>
    /// Set only by OnAvatarLoaded; while it is null the page shows the waiting card and presets are
    /// not checked for missing parameters.
    /// </summary>
    private string? currentAvatarId;
    /// <summary>
    /// These three prompt fields are filled by AddComponentReferenceCapture at the end of
    /// BuildRenderTree, so they are only usable after the first render.
    /// </summary>
    private ConfirmPrompt<Preset> deletePrompt = null!;
    private ConfirmPrompt<Preset> overwritePrompt = null!;
    private ConfirmPrompt<PresetCategory> deleteCategoryPrompt = null!;

    /// <summary>
    /// Holds a freshly created item for a single render; OnAfterRender clears both fields, so
    /// newCategory == category is true only on the render right after creation.
    /// </summary>
    private Preset? newPreset;
    private PresetCategory? newCategory;

    [Parameter]
    public int? CategoryId { get; set; }

    [Inject]
    private ILogger<PresetListView> Log { get; set; } = null!;

    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    [Inject]
    private OscServerManager OscServer { get; set; } = null!;

    [Inject]
    private PresetsService Service { get; set; } = null!;

    [Inject]
    private ToastService Toasts { get; set; } = null!;

    protected override void OnInitialized()
    {
        // Reloaded may be raised outside the renderer's context, so the re-render is dispatched
        // through InvokeAsync.
        Model = PresetsViewModel.Create(Services);
        Model.Reloaded += () => InvokeAsync(StateHasChanged);
        OscServer.Toggled += OscServerOnToggled;

        // Toggled only reports future changes, so a server that is already running is handled here
        // to get the avatar and menu subscriptions in place.
        if (OscServer.IsRunning)
        {
            OscServerOnToggled();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs after OnInitialized has created Model and again whenever CategoryId changes,
        // keeping the model on the folder named by the route parameter.
        await Model.NavigateAsync(CategoryId, CancellationToken);
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Called after every render, so the "new item" markers last for exactly one render pass.
        newPreset = null;
        newCategory = null;
    }

    private void OscServerOnToggled()
    {
        // The null-conditional makes this a no-op when the toggle turned the server off, leaving
        // nothing to subscribe to.
        OscServer.Server?.Sync.AvatarId
            .SubscribeAndInvoke(OnAvatarLoaded);

        OscServer.Server?.Sync.StateClient.Menu
            .SubscribeAndInvoke(OnMenuLoaded);
    }

    private void OnMenuLoaded(object? sender, ValueChangedEventArgs<MenuDescriptor?> e)
    {
        // Nothing is stored; Menu is re-read from the server during the render.
        InvokeAsync(StateHasChanged);
    }

    private void OnAvatarLoaded(object? sender, ValueChangedEventArgs<string?> e)
    {
        // The avatar event can arrive off the render thread, so all state changes are marshalled
        // through InvokeAsync.
        InvokeAsync(async () =>
        {
            currentAvatarId = e.Value;
            // The avatar is set before navigating so that CategoryId is resolved against the new
            // avatar's presets rather than the previous one's.
            await Model.SetAvatarAsync(currentAvatarId, CancellationToken);
            await Model.NavigateAsync(CategoryId, CancellationToken);

            if (currentAvatarId != null)
                await EnsurePresetsUpToDateAsync();

            await InvokeAsync(StateHasChanged);
        });
    }

    /// <summary>
    /// Counts presets rather than parameters: if three presets gain 2, 0 and 5 parameters, affected
    /// is 2 and the toast reads "2 presets were updated…".
    /// </summary>
    private async Task EnsurePresetsUpToDateAsync()
    {
        var affected = 0;

        // Materialized to an array because the same instances are changed in the loop and then
        // saved as one batch.
        var presets = await Model.GetAllPresets(CancellationToken).ToArrayAsync(CancellationToken);

        foreach (var preset in presets)
        {
            // Server is assumed non-null here because this runs only from the avatar subscription
            // made while the server was running.
            var added = await Service.AddMissingParameters(preset, OscServer.Server!.Sync.StateClient);
            affected += added > 0 ? 1 : 0;
        }

        // When no preset gained anything, there is no save and no toast.
        if (affected == 0)
            return;

        await Model.SaveRangeAsync(presets, CancellationToken);

        await Toasts.DisplayToast(new Toast
        {
            Style = BootstrapStyle.Info,
            Message = affected == 1
                ? "1 preset was updated with new avatar parameters"
                : $"{affected} presets were updated with new avatar parameters"
        }, CancellationToken);
    }

    private async Task ApplyPresetAsync(Preset preset)
    {
        await Service.ApplyPresetAsync(preset, OscServer.Server!.Sync.StateClient);
    }

    private async Task SavePresetAsync(Preset preset)
    {
        await Model.SaveAsync(preset, CancellationToken);
    }

    /// <summary>
    /// Assigns 1-based Order values in list order, so [A, B, C] becomes 1, 2, 3, and then has the
    /// model persist the arrangement.
    /// </summary>
    public async Task RearrangePresetsAsync(IReadOnlyList<Preset> presets)
    {
        presets.ForEach((x, i) => x.Order = i + 1);
        
        await Model.UpdateArrangementAsync(CancellationToken);
    }

    private async Task CreatePresetAsync()
    {
        newPreset = await Model.CreatePresetAsync();
    }

    private async Task OverwritePresetAsync(Preset preset)
    {
        // A declined prompt leaves the preset untouched; only confirmation records and saves.
        if (!await overwritePrompt.Prompt(preset))
            return;

        // Record the latest state from Unity
        await Service.RecordStateAsync(preset, OscServer.Server!.Sync.StateClient);

        await Model.SaveAsync(preset, CancellationToken);

        await Toasts.DisplayToast(new Toast
        {
            Style = BootstrapStyle.Success,
            Message = $"Preset '{preset.Name}' was overwritten"
        }, CancellationToken);
    }

    private async Task DeletePresetAsync(Preset preset)
    {
        if (!await deletePrompt.Prompt(preset))
            return;

        await Model.DeletePresetAsync(preset, CancellationToken);
    }

    private async Task ImportPresetsFromFileAsync()
    {
        // The file type filter is given per platform: a MIME type on Android and an extension on
        // WinUI.
        var result = await FilePicker.Default.PickAsync(
            new PickOptions
            {
                PickerTitle = "Choose a presets JSON file",
                FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    [DevicePlatform.Android] = ["application/json"],
                    [DevicePlatform.WinUI] = [".json"]
                })
            });

        // A null result means no file was picked, so there is nothing to import.
        if (result is null)
            return;
        
        var json = await File.ReadAllTextAsync(result.FullPath, CancellationToken);

        await ImportPresetsAsync(json);
    }

    private async Task ImportPresetsFromClipboardAsync()
    {
        // A null clipboard becomes an empty string, so a failure surfaces through
        // ImportPresetsAsync's error toast rather than here.
        var json = await Clipboard.GetTextAsync() ?? "";

        await ImportPresetsAsync(json);
    }

    /// <summary>
    /// Any exception from parsing, saving or reloading is logged and shown as a danger toast for 5
    /// seconds instead of propagating to the UI.
    /// </summary>
    private async Task ImportPresetsAsync(string json)
    {
        try
        {
            var container = PresetShareData.Deserialize(json);
            // Each imported preset is placed into the folder currently being viewed, whatever
            // folder it carried in the shared data.
            var presets = container.GetPresets().Select(x =>
            {
                x.Category = Model.CurrentCategory;
                return x;
            });

            await Service.SavePresetsAsync(currentAvatarId, presets);
            // Reloads after saving so that Model.Items includes the imported presets before the
            // explicit re-render.
            await Model.ReloadAsync(CancellationToken);
            StateHasChanged();

            await Toasts.DisplayToast(new Toast
            {
                Message = $"{container.GetToastName()} imported successfully",
                Style = BootstrapStyle.Info
            }, CancellationToken);
        }
        catch (Exception e)
        {
            Log.LogError(e, "Error while importing preset");
            await Toasts.DisplayToast(new Toast
            {
                Message = $"Something went wrong: {e.GetType().Name}: {e.Message}",
                AutoHideMilliseconds = 5000,
                Style = BootstrapStyle.Danger
            }, CancellationToken);
        }
    }

    private async Task DeleteCategoryAsync(PresetCategory category)
    {
        if (!await deleteCategoryPrompt.Prompt(category))
            return;

        // Nothing is deleted unless the folder prompt is confirmed.
        await Model.DeleteCategoryAsync(category, CancellationToken);
    }
    
    private async Task SaveCategoryAsync(PresetCategory category)
    {
        await Model.SaveAsync(category, CancellationToken);
    }
    
    private async Task RearrangeCategoriesAsync(IReadOnlyList<PresetCategory> categories)
    {
        // Uses the same 1-based renumbering as RearrangePresetsAsync, applied to folders.
        categories.ForEach((x, i) => x.Order = i + 1);

        await Model.UpdateArrangementAsync(CancellationToken);
    }

    private async Task RearrangeItemsAsync(ListReorderedEventArgs e)
    {
        // Works on a copy of the mixed folder and preset list, then writes positions 1..n back
        // onto the items themselves before persisting.
        var items = Model.Items.ToList();
        items.Rearrange(e.OldIndex, e.NewIndex);
        items.ForEach((x, i) => x.Order = i + 1);
        
        await Model.UpdateArrangementAsync(CancellationToken);
    }

    private async Task CreateCategoryAsync()
    {
        // The returned category is kept in newCategory so the following render opens its view in
        // editing mode.
        newCategory = await Model.CreateCategoryAsync(CancellationToken);
        StateHasChanged();
    }

    private async Task CycleLayoutAsync()
    {
        // Cycles SplitFoldersFirst → SplitItemsFirst → Joined → SplitFoldersFirst; any other value
        // also restarts at SplitFoldersFirst.
        await Model.SetLayoutAsync(Model.Layout switch
            {
                PresetLayout.SplitFoldersFirst => PresetLayout.SplitItemsFirst,
                PresetLayout.SplitItemsFirst => PresetLayout.Joined,
                _ => PresetLayout.SplitFoldersFirst
            }, CancellationToken);
        
        StateHasChanged();
    }

    private async Task OnReparentItemAsync(int? categoryId, DropEventArgs e)
    {
        // The drop value is the item's index in Model.Items, written into data-dropvalue during
        // rendering; a missing value aborts the move.
        var index = e.GetValue<int>();
        if (index is null)
            return;
        var item = Model.Items[index.Value];
        // Category is cleared so that only the new CategoryId describes the parent when the item
        // is saved.
        item.CategoryId = categoryId;
        item.Category = null;
        // int.MaxValue is above any 1-based position the rearrange handlers assign, so the moved
        // item follows every numbered item in the target.
        item.Order = int.MaxValue;
        await Model.SaveAsync(item, CancellationToken);
        // Reloads because the item has left the current folder's listing.
        await Model.ReloadAsync(CancellationToken);
    }

    protected override void Dispose(bool disposing)
    {
        OscServer.Toggled -= OscServerOnToggled;
        // Server is only guaranteed to exist while running, so the avatar and menu handlers are
        // detached only in that case.
        if (OscServer.IsRunning)
        {
            OscServer.Server!.Sync.AvatarId.Changed -= OnAvatarLoaded;
            OscServer.Server.Sync.StateClient.Menu.Changed -= OnMenuLoaded;
        }
        
        base.Dispose(disposing);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed constants so the renderer can diff frames; new elements need
        // unused numbers.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-content-medium");

        // Three states: server off, server on with no avatar yet, and the full list once an avatar
        // id has arrived.
        if (!OscServer.IsRunning)
        {
            builder.AddMarkupContent(2, "<div class=\"card card-body align-self-md-center\"><span>To use presets, please enable <a class=\"link-external\" href=\"osc\">OSC</a> and wait until an avatar is loaded.</span></div>");
        }
        else if (currentAvatarId == null)
        {
            builder.AddMarkupContent(3, "<div class=\"card card-body align-self-md-center\">Waiting for avatar to be loaded...</div>");
        }
        else
        {
            if (Menu == null)
            {
                // Shown as a warning only; the list is still rendered without a menu.
                builder.AddMarkupContent(4, "<div class=\"card card-body bg-warning-subtle text-center mb-2\">Warning! No menu was loaded for this avatar. Menu blacklist rules will be ignored!</div>");
            }

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "d-flex flex-grow-1 mb-2 gap-2");

            builder.OpenComponent<Breadcrumbs>(7);
            builder.AddComponentParameter(8, "NavClass", "flex-grow-1");
            builder.AddComponentParameter(9, "class", "border-top border-bottom");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(crumbs =>
            {
                crumbs.OpenComponent<Breadcrumb>(11);
                crumbs.CloseComponent();

                // Prepend(null) adds the root crumb. With two folder crumbs the indices run 0, 1,
                // 2, and only index 2 equals Crumbs.Count, so it is last and active.
                foreach (var (index, crumb) in Model.Crumbs.Prepend(null).Index())
                {
                    var last = index == Model.Crumbs.Count;
                    var href = crumb != null ? $"/presets/{crumb.Id}" : "/presets";
                    // The root crumb is named after the avatar, or "Presets" when no avatar name
                    // is known.
                    var name = crumb?.Name ?? AvatarName ?? "Presets";

                    crumbs.OpenComponent<Breadcrumb>(12);
                    crumbs.AddComponentParameter(13, "class", "position-relative");
                    crumbs.AddComponentParameter(14, "Href", href);
                    crumbs.AddComponentParameter(15, "Active", last);
                    crumbs.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<PresetCategoryDropArea>(17);
                        content.AddComponentParameter(18, "Model", Model);
                        content.AddComponentParameter(19, "Target", crumb);
                        content.AddComponentParameter(20, "Name", name);
                        // The drop area gets the opposite of the crumb's Active flag, so it is
                        // enabled on every crumb except the current folder.
                        content.AddComponentParameter(21, "Active", !last);
                        content.AddComponentParameter(22, "TooltipIcon", "bi-arrow-up");
                        content.AddComponentParameter(23, "class", "w-100");
                        content.CloseComponent();
                        content.AddMarkupContent(24, " ");
                        content.AddContent(25, name);
                    }));
                    crumbs.CloseComponent();
                }
            }));
            builder.CloseComponent();

            // Only the split layouts get an arrow icon; the combined layout renders the layout
            // icon alone.
            var (layoutTitle, layoutIcon, arrowIcon) = Model.Layout switch
            {
                PresetLayout.SplitFoldersFirst => ("Separated (Folders first)", "bi-view-stacked", "bi-arrow-down"),
                PresetLayout.SplitItemsFirst => ("Separated (Presets first)", "bi-view-stacked", "bi-arrow-up"),
                _ => ("Combined", "bi-view-list", (string?)null)
            };

            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "class", "btn btn-sm");
            builder.AddAttribute(28, "title", layoutTitle);
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CycleLayoutAsync));
            builder.OpenElement(30, "i");
            builder.AddAttribute(31, "class", "bi " + layoutIcon);
            builder.CloseElement();
            if (arrowIcon != null)
            {
                builder.OpenElement(32, "i");
                builder.AddAttribute(33, "class", "bi " + arrowIcon);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenComponent<PresetSettingsView>(35);
            builder.AddComponentParameter(36, "Model", Model);
            builder.CloseComponent();

            builder.CloseElement();

            // Items mixes presets and folders; the switch below picks the view by runtime type,
            // and any other item type renders only the drag handle.
            builder.OpenComponent<DraggableList<IPresetItem>>(37);
            builder.AddComponentParameter(38, "class", "d-flex flex-column gap-2 z-3");
            builder.AddComponentParameter(39, "Items", Model.Items);
            builder.AddComponentParameter(40, "Reordered", EventCallback.Factory.Create<ListReorderedEventArgs>(this, RearrangeItemsAsync));
            builder.AddComponentParameter(41, "ChildContent", (RenderFragment<(int, IPresetItem)>)(context => item =>
            {
                item.OpenElement(42, "div");
                item.AddAttribute(43, "class", "d-flex");
                item.AddAttribute(44, "data-droptags", "preset-item");
                // Carries the list index that OnReparentItemAsync reads back from the drop event.
                item.AddAttribute(45, "data-dropvalue", context.Item1);
                item.AddMarkupContent(46, "<div class=\"drag-handle pe-2\"></div>");

                switch (context.Item2)
                {
                    case Preset preset:
                        item.OpenComponent<PresetView>(47);
                        item.AddComponentParameter(48, "class", "flex-grow-1");
                        item.AddComponentParameter(49, "Preset", preset);
                        item.AddComponentParameter(50, "Changed", EventCallback.Factory.Create<Preset>(this, SavePresetAsync));
                        item.AddComponentParameter(51, "Apply", EventCallback.Factory.Create<Preset>(this, ApplyPresetAsync));
                        item.AddComponentParameter(52, "Overwrite", EventCallback.Factory.Create<Preset>(this, OverwritePresetAsync));
                        item.AddComponentParameter(53, "Delete", EventCallback.Factory.Create<Preset>(this, DeletePresetAsync));
                        item.CloseComponent();
                        break;

                    case PresetCategory category:
                        item.OpenComponent<PresetCategoryView>(54);
                        item.AddComponentParameter(55, "class", "flex-grow-1");
                        item.AddComponentParameter(56, "Model", Model);
                        item.AddComponentParameter(57, "Category", category);
                        // True only on the render right after CreateCategoryAsync, because
                        // OnAfterRender then resets newCategory.
                        item.AddComponentParameter(58, "EditingInitially", category == newCategory);
                        item.AddComponentParameter(59, "Changed", EventCallback.Factory.Create<PresetCategory>(this, SaveCategoryAsync));
                        item.AddComponentParameter(60, "Delete", EventCallback.Factory.Create<PresetCategory>(this, DeleteCategoryAsync));
                        item.CloseComponent();
                        break;
                }

                item.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "btn-group align-self-md-center");

            builder.OpenElement(63, "button");
            builder.AddAttribute(64, "class", "btn btn-primary");
            builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreatePresetAsync));
            builder.AddContent(66, "+ Save preset");
            builder.CloseElement();

            // The split toggle holds the secondary actions: new folder, and import from file or
            // from clipboard.
            builder.OpenComponent<PopoverSplitToggle>(68);
            builder.AddComponentParameter(69, "Class", "btn-primary flex-grow-0");
            builder.AddAttribute(70, "ChildContent", (RenderFragment)(toggle =>
            {
                toggle.OpenComponent<Popover>(71);
                toggle.AddAttribute(72, "ChildContent", (RenderFragment)(popover =>
                {
                    popover.OpenComponent<PopoverAction>(73);
                    popover.AddComponentParameter(74, "Action", EventCallback.Factory.Create(this, CreateCategoryAsync));
                    popover.AddComponentParameter(75, "Icon", "bi bi-folder-plus");
                    popover.AddAttribute(76, "ChildContent", (RenderFragment)(text => text.AddContent(77, "New folder")));
                    popover.CloseComponent();

                    popover.OpenComponent<PopoverDivider>(79);
                    popover.CloseComponent();

                    popover.OpenComponent<PopoverAction>(81);
                    popover.AddComponentParameter(82, "Action", EventCallback.Factory.Create(this, ImportPresetsFromFileAsync));
                    popover.AddComponentParameter(83, "Icon", "bi bi-file-earmark-arrow-down");
                    popover.AddAttribute(84, "ChildContent", (RenderFragment)(text => text.AddContent(85, "Import from file")));
                    popover.CloseComponent();

                    popover.OpenComponent<PopoverAction>(87);
                    popover.AddComponentParameter(88, "Action", EventCallback.Factory.Create(this, ImportPresetsFromClipboardAsync));
                    popover.AddComponentParameter(89, "Icon", "bi bi-clipboard-fill");
                    popover.AddAttribute(90, "ChildContent", (RenderFragment)(text => text.AddContent(91, "Import from clipboard")));
                    popover.CloseComponent();
                }));
                toggle.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        builder.CloseElement();

        // The prompts are rendered outside the state branches, so their references are captured
        // whatever the server state.
        builder.OpenComponent<ConfirmPrompt<Preset>>(93);
        builder.AddComponentParameter(94, "Title", "Are you sure you want to delete this preset?");
        builder.AddAttribute(95, "ChildContent", (RenderFragment<Preset>)(preset => content =>
        {
            content.OpenComponent<PresetView>(96);
            content.AddComponentParameter(97, "Preset", preset);
            content.AddComponentParameter(98, "Interactive", false);
            content.CloseComponent();
        }));
        // Stores the rendered prompt instance so DeletePresetAsync can await its answer.
        builder.AddComponentReferenceCapture(99, value => deletePrompt = (ConfirmPrompt<Preset>)value);
        builder.CloseComponent();

        builder.OpenComponent<ConfirmPrompt<PresetCategory>>(101);
        builder.AddComponentParameter(102, "Title", "Are you sure you want to delete this folder?");
        builder.AddAttribute(103, "ChildContent", (RenderFragment<PresetCategory>)(category => content =>
        {
            content.OpenComponent<PresetCategoryView>(104);
            content.AddComponentParameter(105, "Category", category);
            content.AddComponentParameter(106, "Interactive", false);
            content.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(107, value => deleteCategoryPrompt = (ConfirmPrompt<PresetCategory>)value);
        builder.CloseComponent();

        builder.OpenComponent<ConfirmPrompt<Preset>>(109);
        builder.AddComponentParameter(110, "Title", "Are you sure you want to overwrite this preset?");
        builder.AddAttribute(111, "ChildContent", (RenderFragment<Preset>)(preset => content =>
        {
            content.OpenComponent<PresetView>(112);
            content.AddComponentParameter(113, "Preset", preset);
            content.AddComponentParameter(114, "Interactive", false);
            content.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(115, value => overwritePrompt = (ConfirmPrompt<Preset>)value);
        builder.CloseComponent();
    }
}
