/*
 * Shows the presets and folders saved for the avatar currently loaded through OSC, and lets the
 * user reorder, apply, overwrite, delete, import and move them into other folders. OnInitialized
 * builds the view model and watches the OSC server being switched on or off. While the server
 * runs, the component follows the avatar id and the menu. A new avatar id sets the model's avatar,
 * navigates to the CategoryId parameter and fills in missing parameters on existing presets.
 * BuildRenderTree draws the page and captures the three confirm prompts that the delete and
 * overwrite handlers await. Dispose detaches the event handlers.
 */
#nullable enable
using CommunityToolkit.Diagnostics;
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Zenvolin.DependencyInjection.Extensions;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.App.Services.Osc;
using Zenvolin.VRC.OSCLink.App.Services.Presets;
using Zenvolin.VRC.OSCLink.Razor.Components.Breadcrumbs;
using Zenvolin.VRC.OSCLink.Razor.Components.DragDrop;
using Zenvolin.VRC.OSCLink.Razor.Components.Lists;
using Zenvolin.VRC.OSCLink.Razor.Components.Modals;
using Zenvolin.VRC.OSCLink.Razor.Components.Popovers;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets;

/// <summary>
/// Subscribes to events on the injected OSC server manager, so it implements IDisposable to remove
/// those handlers when the component goes away.
/// </summary>
public class PresetListView : ComponentBase, IDisposable
{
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

    /// <summary>
    /// Created from the service provider in OnInitialized rather than injected, so it is null
    /// before initialization.
    /// </summary>
    private PresetsViewModel Model { get; set; } = null!;

    /// <summary>
    /// Null when no server is running or no menu has loaded; the page then shows the blacklist
    /// warning card above the list.
    /// </summary>
    private MenuDescriptor? Menu => OscServer.Server?.Sync.StateClient.Menu.Value;

    /// <summary>
    /// Used as the label of the root breadcrumb, falling back to "Presets" when there is no server
    /// or session.
    /// </summary>
    private string? AvatarName => OscServer.Server?.Sync.StateClient.Session?.State.AvatarName;
    
    /// <summary>
    /// A null value is passed to NavigateAsync unchanged; every parameter set, including the first,
    /// navigates again.
    /// </summary>
    [Parameter]
    public int? CategoryId { get; set; }

    /// <summary>
    /// Set only in OnAvatarLoaded. While it is null the list, create and import controls are not
    /// rendered, and ImportPresets depends on that when it asserts non-null.
    /// </summary>
    private string? currentAvatarId;

    protected override void OnInitialized()
    {
        Model = PresetsViewModel.Create(Services);
        // Reloaded may be raised outside the renderer's synchronization context, so the re-render
        // is dispatched through InvokeAsync.
        Model.Reloaded += () => InvokeAsync(StateHasChanged);

        OscServer.Toggled += OscServerOnToggled;
        // Toggled does not fire for a server that was already running before this component
        // subscribed, so the handler is called directly to attach the avatar and menu
        // subscriptions.
        if(OscServer.IsRunning) OscServerOnToggled();
    }

    protected override async Task OnParametersSetAsync()
    {
        await Model.NavigateAsync(CategoryId);
    }

    /// <summary>
    /// The three prompts are filled in by reference capture during the first render; every handler
    /// that awaits them is reachable only from rendered controls.
    /// </summary>
    private ConfirmPrompt<Preset> deletePrompt = null!;
    private ConfirmPrompt<Preset> overwritePrompt = null!;
    private ConfirmPrompt<PresetCategory> deleteCategoryPrompt = null!;

    protected override void OnAfterRender(bool firstRender)
    {
        // Forget about newly created items once they have been rendered
        newPreset = null;
        // Because EditingInitially compares against newCategory, only the render right after
        // creation opens the new folder for editing.
        newCategory = null;
    }

    private void OscServerOnToggled()
    {
        // SubscribeAndInvoke also runs the handler with the current value, so an avatar that is
        // already loaded is picked up at once.
        // A stop raises Toggled too, and then there is no server to subscribe to.
        OscServer.Server?.Sync.AvatarId.SubscribeAndInvoke(OnAvatarLoaded);
        OscServer.Server?.Sync.StateClient.Menu.SubscribeAndInvoke(OnMenuLoaded);
    }

    private void OnMenuLoaded(object? sender, Utilities.ValueChangedEventArgs<MenuDescriptor?> e)
    {
        // Menu is read live from the server, so a re-render is enough to show or hide the warning.
        InvokeAsync(StateHasChanged);
    }

    private void OnAvatarLoaded(object? sender, Utilities.ValueChangedEventArgs<string?> e)
    {
        // The whole body runs through InvokeAsync because the change event can arrive off the
        // render context and the body mutates component state.
        InvokeAsync(async () =>
        {
            currentAvatarId = e.Value;
            // The avatar is set before navigating, so the CategoryId lookup and the preset list
            // refer to the new avatar.
            await Model.SetAvatarAsync(currentAvatarId);
            await Model.NavigateAsync(CategoryId);

            // An unloaded avatar (null id) only resets the view; there is nothing to bring up to
            // date.
            if (currentAvatarId != null)
            {
                await EnsurePresetsUpToDate();
            }
            
            await InvokeAsync(StateHasChanged);
        });
    }

    /// <summary>
    /// Counts presets rather than parameters: a preset counts once if AddMissingParameters reports
    /// any additions. For example, presets with 2, 0 and 5 missing parameters give updated = 2 and
    /// the plural message. When anything changed, all presets in Model.Presets are saved in a
    /// single call.
    /// </summary>
    private async Task EnsurePresetsUpToDate()
    {
        var updated = 0;
        foreach (var preset in Model.Presets)
        {
            var count = await Service.AddMissingParameters(preset, OscServer.Server!.Sync.StateClient);
            updated += count > 0 ? 1 : 0;
        }

        if (updated == 0) return;
        
        await Model.SavePresetsAsync(Model.Presets);
        
        // The singular text has no placeholder, so string.Format leaves it as is.
        var message = updated == 1 
            ? "1 preset was updated with new avatar parameters"
            : "{0} presets were updated with new avatar parameters";
        await Toasts.DisplayToast(new Toast
        {
            Style = BootstrapStyle.Info,
            Message = string.Format(message, updated),
        });
    }

    private async Task ApplyPreset(Preset preset)
    {
        // The server is asserted non-null because the apply button only exists in the branch
        // rendered while the server is running.
        await Service.ApplyPresetAsync(preset, OscServer.Server!.Sync.StateClient);
    }
    
    private async Task SavePreset(Preset preset)
    {
        await Model.SavePresetsAsync([preset]);
    }
    
    private async Task RearrangePresets(IReadOnlyList<Preset> presets)
    {
        // Renumbers from 1 in list order; for example, three presets become 1, 2, 3 no matter what
        // orders they had before.
        presets.ForEach((x, i) => x.Order = i + 1);
        await Model.UpdateArrangementAsync();
    }
    
    private Preset? newPreset;
    
    private async Task CreatePreset()
    {
        newPreset = await Model.CreatePresetAsync();
    }
    
    private async Task OverwritePreset(Preset preset)
    {
        // A declined prompt leaves the preset untouched, and nothing is recorded or saved.
        if (!await overwritePrompt.Prompt(preset)) return;
        // The current avatar state is recorded into the preset object first, and then persisted.
        await Service.RecordStateAsync(preset, OscServer.Server!.Sync.StateClient);
        await Model.SavePresetsAsync([preset]);
        
        await Toasts.DisplayToast(new Toast
        {
            Style = BootstrapStyle.Warning,
            Message = $"Preset '{preset.Name}' was overwritten",
        });
    }

    private async Task DeletePreset(Preset preset)
    {
        if (!await deletePrompt.Prompt(preset)) return;
        await Model.DeletePresetAsync(preset);
    }

    private async Task ImportPresetsFromFile()
    {
        // Android filters by MIME type and WinUI by extension. PickAsync yields null when the user
        // cancels.
        var file = await FilePicker.Default.PickAsync(new PickOptions
        {
            PickerTitle = "Choose a presets JSON file",
            FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                [DevicePlatform.Android] = ["application/json"],
                [DevicePlatform.WinUI] = [".json"],
            }),
        });
        if (file == null) return;
        var json = await File.ReadAllTextAsync(file.FullPath);
        await ImportPresets(json);
    }

    private async Task ImportPresetsFromClipboard()
    {
        // A null clipboard becomes an empty string. Any parse failure on it is caught and reported
        // by ImportPresets.
        var json = await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.GetTextAsync() ?? "";
        await ImportPresets(json);
    }

    private async Task ImportPresets(string json)
    {
        try
        {
            // Any exception from parsing, saving or reloading lands in the catch block and becomes
            // a danger toast instead of propagating.
            var data = PresetShareData.Deserialize(json);
            var presets = data.GetPresets();
            // Select is deferred, so the Category assignment happens only when SavePresetsAsync
            // enumerates the sequence. This puts every imported preset into the folder currently
            // shown.
            presets = presets.Select(x =>
            {
                x.Category = Model.CurrentCategory;
                return x;
            });
            await Service.SavePresetsAsync(currentAvatarId!, presets);
            // The service saved directly rather than through the model, so the model is reloaded
            // before re-rendering.
            await Model.ReloadAsync();
            StateHasChanged();

            await Toasts.DisplayToast(new Toast
            {
                Message = $"{data.GetToastName()} imported successfully",
                Style = BootstrapStyle.Info,
            });
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Error while importing preset");

            await Toasts.DisplayToast(new Toast
            {
                Message = $"Something went wrong: {ex.GetType().Name}: {ex.Message}",
                AutoHideMilliseconds = 5000,
                Style = BootstrapStyle.Danger,
            });
        }
    }

    private async Task DeleteCategory(PresetCategory category)
    {
        // Declining the prompt returns before anything is deleted.
        if (!await deleteCategoryPrompt.Prompt(category)) return;
        await Model.DeleteCategoryAsync(category);
    }

    private async Task SaveCategory(PresetCategory category)
    {
        await Model.SaveCategoriesAsync([category]);
    }
    
    private async Task RearrangeCategories(IReadOnlyList<PresetCategory> categories)
    {
        // Same 1-based renumbering as presets, applied to folders only.
        categories.ForEach((x, i) => x.Order = i + 1);
        await Model.UpdateArrangementAsync();
    }
    
    private async Task RearrangeItems(ListReorderedEventArgs e)
    {
        // Works on a copy of the combined list. After the move, every item, preset or folder, is
        // numbered 1..n in that order, so both kinds share one order sequence.
        var items = Model.Items.ToList();
        items.Rearrange(e.OldIndex, e.NewIndex);
        items.ForEach((x, i) => x.Order = i + 1);
        await Model.UpdateArrangementAsync();
    }

    private async Task CreateCategory()
    {
        newCategory = await Model.CreateCategoryAsync();
        StateHasChanged();
    }

    private PresetCategory? newCategory;

    /// <summary>
    /// Toggled is removed first. The value handlers are detached only while a server exists, since
    /// a stopped server has no Sync to unsubscribe from.
    /// </summary>
    public void Dispose()
    {
        OscServer.Toggled -= OscServerOnToggled;
        
        if (OscServer.IsRunning)
        {
            OscServer.Server!.Sync.AvatarId.Changed -= OnAvatarLoaded;
            OscServer.Server!.Sync.StateClient.Menu.Changed -= OnMenuLoaded;
        }
    }

    private async Task CycleLayoutAsync()
    {
        // Cycles SplitFoldersFirst → SplitItemsFirst → Joined → SplitFoldersFirst; any other value
        // also falls through to SplitFoldersFirst.
        await Model.SetLayoutAsync(Model.Layout switch
        {
            PresetLayout.SplitFoldersFirst => PresetLayout.SplitItemsFirst,
            PresetLayout.SplitItemsFirst => PresetLayout.Joined,
            var _ => PresetLayout.SplitFoldersFirst,
        });
        StateHasChanged();
    }

    /// <summary>
    /// The drop value is the item's index in Model.Items, written into data-dropvalue by the list
    /// below, and a drop without a readable value is ignored.
    /// </summary>
    private async Task OnReparentItem(int? categoryId, DropEventArgs e)
    {
        var index = e.GetValue<int>();
        if (index == null) return;
        
        var item = Model.Items[index.Value];
        item.CategoryId = categoryId;
        // Category is cleared so that CategoryId alone decides the new parent when saving.
        item.Category = null;
        // int.MaxValue sorts after any order assigned by the 1-based renumbering, so the moved
        // item lands last in its new folder.
        item.Order = int.MaxValue; // Place at the end
        
        switch (item)
        {
            case Preset preset:
                await Model.SavePresetsAsync([preset]);
                break;
            case PresetCategory category:
                await Model.SaveCategoriesAsync([category]);
                break;
        }
        // Reloading drops the moved item from the current view and picks up any ordering the
        // service applied.
        await Model.ReloadAsync();
    }

    /// <summary>
    /// The page has three states: server off, server on without an avatar, and the full list. The
    /// confirm prompts are emitted after the page div in every state, so their references exist as
    /// soon as the first render completes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-content-medium");
        if (!OscServer.IsRunning)
        {
            builder.AddMarkupContent(2, "<div class=\"card card-body align-self-md-center\"><span>\r\n                To use presets, please enable <a class=\"link-external\" href=\"osc\">OSC</a> and wait until an avatar is loaded.\r\n            </span></div>");
        }
        else if (currentAvatarId == null)
        {
            builder.AddMarkupContent(3, "<div class=\"card card-body align-self-md-center\">\r\n            Waiting for avatar to be loaded...\r\n        </div>");
        }
        else
        {
            if (Menu == null)
            {
                builder.AddMarkupContent(4, "<div class=\"card card-body bg-warning-subtle text-center mb-2\">\r\n                Warning! No menu was loaded for this avatar. Menu blacklist rules will be ignored!\r\n            </div>");
            }

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "d-flex flex-grow-1 mb-2 gap-2");
            builder.OpenComponent<Breadcrumbs>(7);
            builder.AddComponentParameter(8, "NavClass", "flex-grow-1");
            builder.AddComponentParameter(9, "class", "border-top border-bottom");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(builder2 =>
            {
                builder2.OpenComponent<Breadcrumb>(11);
                builder2.CloseComponent();

                // Prepending null adds the root entry at index 0, so with two crumbs the indices
                // run 0, 1, 2 and only index 2, equal to Crumbs.Count, is marked last.
                foreach (var (index, crumb) in Model.Crumbs.Prepend(null).Index())
                {
                    var last = index == Model.Crumbs.Count;
                    // The root crumb links to /presets; folder crumbs link by the id read through
                    // IdDomain.
                    var href = crumb != null ? $"/presets/{((IdDomain)crumb).Id}" : "/presets";
                    var name = crumb?.Name ?? AvatarName ?? "Presets";

                    builder2.OpenComponent<Breadcrumb>(12);
                    builder2.AddComponentParameter(13, "class", "position-relative");
                    builder2.AddComponentParameter(14, "Href", href);
                    builder2.AddComponentParameter(15, "Active", (bool?)last);
                    builder2.AddAttribute(16, "ChildContent", (RenderFragment)(builder3 =>
                    {
                        builder3.OpenComponent<PresetCategoryDropArea>(17);
                        builder3.AddComponentParameter(18, "Model", Model);
                        builder3.AddComponentParameter(19, "Target", crumb);
                        builder3.AddComponentParameter(20, "Name", name);
                        // Each crumb except the current folder accepts drops, letting items be
                        // moved up to any ancestor.
                        builder3.AddComponentParameter(21, "Active", !last);
                        builder3.AddComponentParameter(22, "TooltipIcon", "bi-arrow-up");
                        builder3.AddComponentParameter(23, "class", "w-100");
                        builder3.CloseComponent();
                        builder3.AddMarkupContent(24, "\r\n                        ");
                        builder3.AddContent(25, name);
                    }));
                    builder2.CloseComponent();
                }
            }));
            builder.CloseComponent();

            // The button shows the current layout. Only the split layouts get an arrow icon, and
            // Combined leaves arrowIcon null so the second icon is skipped.
            var (title, icon, arrowIcon) = Model.Layout switch
            {
                PresetLayout.SplitFoldersFirst => ("Separated (Folders first)", "bi-view-stacked", "bi-arrow-down"),
                PresetLayout.SplitItemsFirst => ("Separated (Presets first)", "bi-view-stacked", "bi-arrow-up"),
                _ => ("Combined", "bi-view-list", (string?)null),
            };

            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "class", "btn btn-sm");
            builder.AddAttribute(28, "title", title);
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CycleLayoutAsync));
            builder.OpenElement(30, "i");
            builder.AddAttribute(31, "class", "bi " + icon);
            builder.CloseElement();
            if (arrowIcon != null)
            {
                builder.OpenElement(32, "i");
                builder.AddAttribute(33, "class", "bi " + arrowIcon);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<DraggableList<IPresetItem>>(34);
            builder.AddComponentParameter(35, "class", "d-flex flex-column gap-2 z-3");
            builder.AddComponentParameter(36, "Items", Model.Items);
            builder.AddComponentParameter(37, "Reordered", EventCallback.Factory.Create<ListReorderedEventArgs>(this, RearrangeItems));
            builder.AddComponentParameter(38, "ChildContent", (RenderFragment<(int, IPresetItem)>)(context => builder2 =>
            {
                builder2.OpenElement(39, "div");
                builder2.AddAttribute(40, "class", "d-flex");
                builder2.AddAttribute(41, "data-droptags", "preset-item");
                // This list index is what OnReparentItem reads back with GetValue<int> when the
                // row is dropped on a folder.
                builder2.AddAttribute(42, "data-dropvalue", context.Item1);
                builder2.AddMarkupContent(43, "<div class=\"drag-handle pe-2\"></div>");

                switch (context.Item2)
                {
                    case Preset preset:
                        builder2.OpenComponent<PresetView>(44);
                        builder2.AddComponentParameter(45, "class", "flex-grow-1");
                        builder2.AddComponentParameter(46, "Preset", preset);
                        builder2.AddComponentParameter(47, "Changed", EventCallback.Factory.Create<Preset>(this, SavePreset));
                        builder2.AddComponentParameter(48, "Apply", EventCallback.Factory.Create<Preset>(this, ApplyPreset));
                        builder2.AddComponentParameter(49, "Overwrite", EventCallback.Factory.Create<Preset>(this, OverwritePreset));
                        builder2.AddComponentParameter(50, "Delete", EventCallback.Factory.Create<Preset>(this, DeletePreset));
                        builder2.CloseComponent();
                        break;
                    case PresetCategory category:
                        builder2.OpenComponent<PresetCategoryView>(51);
                        builder2.AddComponentParameter(52, "class", "flex-grow-1");
                        builder2.AddComponentParameter(53, "Model", Model);
                        builder2.AddComponentParameter(54, "Category", category);
                        // True only for the folder just created by CreateCategory, until
                        // OnAfterRender clears it.
                        builder2.AddComponentParameter(55, "EditingInitially", category == newCategory);
                        builder2.AddComponentParameter(56, "Changed", EventCallback.Factory.Create<PresetCategory>(this, SaveCategory));
                        builder2.AddComponentParameter(57, "Delete", EventCallback.Factory.Create<PresetCategory>(this, DeleteCategory));
                        builder2.CloseComponent();
                        break;
                }

                builder2.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "btn-group align-self-md-center");
            builder.OpenElement(60, "button");
            builder.AddAttribute(61, "class", "btn btn-primary");
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreatePreset));
            builder.AddContent(63, "+ Save preset");
            builder.CloseElement();
            builder.AddMarkupContent(64, "\r\n            ");
            builder.OpenComponent<PopoverSplitToggle>(65);
            builder.AddComponentParameter(66, "Class", "btn-primary flex-grow-0");
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(builder2 =>
            {
                builder2.OpenComponent<Popover>(68);
                builder2.AddAttribute(69, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.OpenComponent<PopoverAction>(70);
                    builder3.AddComponentParameter(71, "Action", EventCallback.Factory.Create(this, CreateCategory));
                    builder3.AddComponentParameter(72, "Icon", "oi oi-folder");
                    builder3.AddAttribute(73, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.AddContent(74, "New folder");
                    }));
                    builder3.CloseComponent();
                    builder3.AddMarkupContent(75, "\r\n                    ");
                    builder3.OpenComponent<PopoverDivider>(76);
                    builder3.CloseComponent();
                    builder3.AddMarkupContent(77, "\r\n                    ");
                    builder3.OpenComponent<PopoverAction>(78);
                    builder3.AddComponentParameter(79, "Action", EventCallback.Factory.Create(this, ImportPresetsFromFile));
                    builder3.AddComponentParameter(80, "Icon", "oi oi-file");
                    builder3.AddAttribute(81, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.AddContent(82, "Import from file");
                    }));
                    builder3.CloseComponent();
                    builder3.AddMarkupContent(83, "\r\n                    ");
                    builder3.OpenComponent<PopoverAction>(84);
                    builder3.AddComponentParameter(85, "Action", EventCallback.Factory.Create(this, ImportPresetsFromClipboard));
                    builder3.AddComponentParameter(86, "Icon", "oi oi-clipboard");
                    builder3.AddAttribute(87, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.AddContent(88, "Import from clipboard");
                    }));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(89, "\r\n\r\n");

        // Shown by DeletePreset; the captured reference lets the handler await the user's answer.
        builder.OpenComponent<ConfirmPrompt<Preset>>(90);
        builder.AddComponentParameter(91, "Title", "Are you sure you want to delete this preset?");
        builder.AddAttribute(92, "ChildContent", (RenderFragment<Preset>)(context => builder2 =>
        {
            builder2.OpenComponent<PresetView>(93);
            builder2.AddComponentParameter(94, "Preset", context);
            // A non-interactive copy of the preset is shown inside the prompt as a preview.
            builder2.AddComponentParameter(95, "Interactive", false);
            builder2.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(96, value => deletePrompt = (ConfirmPrompt<Preset>)value);
        builder.CloseComponent();
        builder.AddMarkupContent(97, "\r\n\r\n");

        // Shown by DeleteCategory, previewing the folder without interaction.
        builder.OpenComponent<ConfirmPrompt<PresetCategory>>(98);
        builder.AddComponentParameter(99, "Title", "Are you sure you want to delete this folder?");
        builder.AddAttribute(100, "ChildContent", (RenderFragment<PresetCategory>)(context => builder2 =>
        {
            builder2.OpenComponent<PresetCategoryView>(101);
            builder2.AddComponentParameter(102, "Category", context);
            builder2.AddComponentParameter(103, "Interactive", false);
            builder2.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(104, value => deleteCategoryPrompt = (ConfirmPrompt<PresetCategory>)value);
        builder.CloseComponent();
        builder.AddMarkupContent(105, "\r\n\r\n");

        // Shown by OverwritePreset before the current avatar state replaces the preset's saved
        // values.
        builder.OpenComponent<ConfirmPrompt<Preset>>(106);
        builder.AddComponentParameter(107, "Title", "Are you sure you want to overwrite this preset?");
        builder.AddAttribute(108, "ChildContent", (RenderFragment<Preset>)(context => builder2 =>
        {
            builder2.OpenComponent<PresetView>(109);
            builder2.AddComponentParameter(110, "Preset", context);
            builder2.AddComponentParameter(111, "Interactive", false);
            builder2.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(112, value => overwritePrompt = (ConfirmPrompt<Preset>)value);
        builder.CloseComponent();
    }
}
