/*
 * Loads the preset settings once when the component initializes, then saves the whole settings
 * object after each blacklist change: a reorder, an added rule or a confirmed delete. The handlers
 * use settings with ! and so assume loading has finished before they run.
 */
using Microsoft.AspNetCore.Components;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.App.Services.Presets;
using Zenvolin.VRC.OSCLink.Razor.Components.Lists;
using Zenvolin.VRC.OSCLink.Razor.Components.Modals;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets;

public partial class PresetSettingsView
{
    [Inject]
    private PresetsService Service
    {
        get;
        set;
    } = null!;
    
    private PresetSettings? settings;
    private ConfirmPrompt<PresetsBlacklistItem>? deletePrompt;

    protected override async Task OnInitializedAsync()
    {
        settings = await Service.LoadSettingsAsync();
    }

    private async Task Rearranged(ListReorderedEventArgs e)
    {
        settings!.Blacklist.Rearrange(e.OldIndex, e.NewIndex);
        await SaveSettings();
    }

    private async Task SaveSettings()
    {
        await Service.SaveSettingsAsync(settings!);
    }

    private async Task OnNewRule()
    {
        var last = settings!.Blacklist.LastOrDefault();
        // A new rule is a copy of the last rule, or an empty rule when the blacklist is empty.
        settings!.Blacklist.Add(last == null ? new() : last with { });
        
        await SaveSettings();
    }

    private async Task OnDeleteRule(PresetsBlacklistItem item)
    {
        // Nothing is saved if the prompt is declined or the item is no longer in the list.
        if (await deletePrompt!.Prompt(item) == false)
            return;

        if (!settings!.Blacklist.Remove(item))
            return;
        
        await SaveSettings();
    }
}
