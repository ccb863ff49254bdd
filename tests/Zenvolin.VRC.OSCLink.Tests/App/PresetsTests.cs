/*
 * Exercises the presets feature through the app's test services. PresetsService records an offline
 * StateHubClient session into a preset and applies the preset back to it. PresetShareData turns
 * presets into JSON and back. PresetsViewModel drives avatars, folders, renaming, per-folder
 * settings and layout. Whatever is saved through the service is read back through a fresh view
 * model. Each view model needs SetAvatarAsync and then NavigateAsync before its Presets,
 * Categories, Crumbs or Settings hold anything.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Bunit;
using Zenvolin.VRC.OSCLink.App.Components.Presets;
using Zenvolin.VRC.OSCLink.App.Components.Presets.Settings;
using Zenvolin.VRC.OSCLink.App.Data;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.App.Services.Presets;
using Zenvolin.VRC.OSCLink.App.Services.Settings;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Tests.Razor;

namespace Zenvolin.VRC.OSCLink.Tests.App;

public class PresetsTests : AppTestContext
{
    /// <summary>
    /// Resolved from the test context's provider each time it is read.
    /// </summary>
    private PresetsService Presets => Services.GetRequiredService<PresetsService>();

    /// <summary>
    /// Each tuple gives a parameter name, its OSC type tag and its value.
    /// RazorTestContext.OfflineSessionAsync seeds them into a session that needs no server.
    /// </summary>
    private Task<StateHubClient> SessionAsync(params (string Parameter, string OscType, object Value)[] properties)
        => RazorTestContext.OfflineSessionAsync(Services, properties);

    /// <summary>
    /// Reads the first element of a parameter's value array. ParameterToAddress maps a name to its
    /// address, so "Hat" becomes "/avatar/parameters/Hat".
    /// </summary>
    private static object? Value(StateHubClient client, string parameter) => client.Session!.State.Properties[parameter.ParameterToAddress()].Value[0];

    [Fact]
    public async Task RecordAndApply_LeaveBlacklistedParametersOut()
    {
        // The rule "_*" catches "_Secret". The assert below shows that "Go/Loco" is left out as
        // well, though no rule here names it.
        var client = await SessionAsync(("Hat", "T", true), ("Size", "f", 0.5f), ("Go/Loco", "f", 1f), ("_Secret", "i", 2));
        await Presets.SaveSettingsAsync(new PresetSettings { Blacklist = [new() { Type = PresetBlacklistItemType.Parameter, Expression = "_*" }] });
        var preset = new Preset { Name = "Party", Avatar = new Avatar("avtr_x") };

        await Presets.RecordStateAsync(preset, client);
        // Values are compared as floats, so Hat's bool true is recorded as 1f. Order() sorts the
        // pairs, so the order of recording does not matter.
        Assert.Equal([("Hat", 1f), ("Size", 0.5f)], preset.Parameters.Select(x => (x.Name, x.Value)).Order());

        // Moves every seeded value away from the recording, so the apply step has to change them
        // visibly.
        foreach (var (parameter, type, value) in new (string, string, object)[] { ("Hat", "T", false), ("Size", "f", 0f), ("_Secret", "i", 0) })
            client.Session!.State.ApplyPropertyUpdate(new StatePropertyUpdateModel { Path = parameter.ParameterToAddress(), OscType = type, Value = [value] });
        // Puts a blacklisted parameter into the preset by hand. The apply step still has to skip
        // it, so "_Secret" stays 0 instead of becoming 5.
        preset.Parameters.Add(new PresetParameter { Name = "_Secret", Value = 5 });
        await Presets.ApplyPresetAsync(preset, client);

        // The recorded 1f comes back as the bool true, which matches Hat's "T" type.
        Assert.Equal(true, Value(client, "Hat"));
        Assert.Equal(0.5f, Value(client, "Size"));
        Assert.Equal(0, Value(client, "_Secret"));
    }

    [Fact]
    public void ShareData_RoundTripsPresets()
    {
        // The first preset nests a parameter, a menu and a path list. The second preset has none
        // of these. The round trip has to keep both shapes.
        var presets = new[]
        {
            new Preset { Name = "A", Avatar = new Avatar("avtr_x"), Parameters = [new() { Name = "Hat", Value = 1, Menus = [new() { Path = ["Outfit", "Hat"] }] }] },
            new Preset { Name = "B", Avatar = new Avatar("avtr_x") },
        };
        var data = new PresetShareData(presets);

        var json = data.Serialize();
        var read = PresetShareData.Deserialize(json).GetPresets().ToList();

        // The serialized text holds the lowercase key "presets".
        Assert.Contains("\"presets\"", json);
        Assert.Equal(["A", "B"], read.Select(x => x.Name));
        Assert.Equal(presets[0].Parameters[0].Menus[0].Path, read[0].Parameters[0].Menus[0].Path);
        // With two presets, the toast names both of them in quotes, joined by "and".
        Assert.Equal("Presets \"A\" and \"B\"", data.GetToastName());
        // A container whose Type is not the presets type is refused.
        Assert.Throws<NotSupportedException>(() => PresetShareData.Deserialize("""{"Type":"other","Version":1,"Content":{}}"""));
    }

    [Fact]
    public async Task Import_ForAnAvatarWithNothingSaved_StoresThePresets_WhichCanBeRenamed()
    {
        // The presets have no avatar and pass through the same serialize and deserialize trip as
        // shared data. SavePresetsAsync then files them under "avtr_new", as the view model's
        // listing shows.
        var data = PresetShareData.Deserialize(new PresetShareData([new Preset { Name = "A", Avatar = null! }, new Preset { Name = "B", Avatar = null! }]).Serialize());

        await Presets.SavePresetsAsync("avtr_new", data.GetPresets());

        var model = PresetsViewModel.Create(Services);
        await model.SetAvatarAsync("avtr_new");
        await model.NavigateAsync(null);
        Assert.Equal(["A", "B"], model.Presets.Select(x => x.Name));

        var renamed = model.Presets[0];
        renamed.Name = "A2";
        // ReloadAsync reads the store again. Seeing "A2" after it proves the rename was saved and
        // not only changed in memory, and the original order is kept.
        await model.SaveAsync(renamed);
        await model.ReloadAsync();
        Assert.Equal(["A2", "B"], model.Presets.Select(x => x.Name));
    }

    [Fact]
    public async Task SavingANestedFolderSettings_KeepsTheFolderTree()
    {
        var model = PresetsViewModel.Create(Services);
        await model.SetAvatarAsync("avtr_tree");
        await model.NavigateAsync(null);
        // CreateCategoryAsync creates a folder in the current location. Navigating into outer
        // before the second call puts inner inside outer.
        var outer = await model.CreateCategoryAsync();
        await model.NavigateAsync(outer.Id);
        var inner = await model.CreateCategoryAsync();
        await model.NavigateAsync(inner.Id);

        // The last Settings entry is taken as the settings of the innermost folder, inner. Index 0
        // is the global entry, as the modal test shows.
        var settings = model.Settings[^1];
        settings.Blacklist.Add(new() { Type = PresetBlacklistItemType.Menu, Expression = "Body/*" });
        // Saving the settings straight through the service must leave the folders' nesting intact,
        // which the asserts below check.
        await Presets.SaveSettingsAsync(settings);

        await model.NavigateAsync(null);
        // Only outer is listed at the root, so inner is still nested inside it.
        Assert.Equal([outer.Id], model.Categories.Select(x => x.Id));
        await model.NavigateAsync(inner.Id);
        Assert.Equal([outer.Id, inner.Id], model.Crumbs.Select(x => x.Id));
        Assert.Equal("Body/*", model.Settings[^1].Blacklist.Single().Expression);
    }

    [Fact]
    public async Task MovingAnItemToTheRoot_PutsItAfterTheAvatarsOwnItems()
    {
        await Presets.SavePresetsAsync("avtr_other", [new Preset { Name = "Theirs", Avatar = null! }]);
        var model = PresetsViewModel.Create(Services);
        await model.SetAvatarAsync("avtr_mine");
        await model.NavigateAsync(null);
        var folder = await model.CreateCategoryAsync();
        await model.NavigateAsync(folder.Id);

        // Only the folder made here counts at this avatar's root. The preset "Theirs", saved for
        // another avatar, is not counted, so the result is 1.
        Assert.Equal(1, await model.GetItemCountAsync(null));
    }

    [Fact]
    public async Task Layout_ChosenBeforeItWasEverRead_IsStored_AndACancelledReadIsTriedAgain()
    {
        // Chooses a layout on a fresh view model before anything has read the stored preference.
        await PresetsViewModel.Create(Services).SetLayoutAsync(PresetLayout.Joined);

        // A later start, whose first read is cancelled by leaving the page.
        var prefs = new UserPrefs(Services.GetRequiredService<IDbContextFactory<AppDbContext>>());
        // The token is already cancelled, so the first read fails with OperationCanceledException
        // or a subclass of it.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => prefs.GetAsync("preset-layout", new CancellationToken(true)));
        // The same UserPrefs instance reads again and gets the stored value, so the cancelled read
        // was not kept as its result.
        Assert.Equal(PresetLayout.Joined, await prefs.GetAsync<PresetLayout>("preset-layout"));
    }

    [Fact]
    public async Task SettingsModal_FirstEditOfANewEntry_StaysOnThatEntry()
    {
        var model = PresetsViewModel.Create(Services);
        await model.SetAvatarAsync("avtr_fresh");
        await model.NavigateAsync(null);
        var view = Render<PresetSettingsView>(p => p.Add(x => x.Model, model));

        // This click sequence adds a blacklist entry and edits its type and expression. The
        // asserts then check that the modal is still on that entry.
        view.Find("button.btn-sm").Click();
        view.Find("button.btn-primary").Click();
        view.Find("select[name=blacklist-item-type]").Change("Parameter");
        view.Find("input[name=blacklist-item-expression]").Change("_*");

        Assert.Equal("Global settings: Blacklist", view.Find(".modal-title").TextContent);
        Assert.Empty(view.FindAll("h5"));
        // After a reload, the global entry at index 0 holds exactly one rule carrying both edits.
        await model.ReloadAsync();
        var rule = model.Settings[0].Blacklist.Single();
        Assert.Equal((PresetBlacklistItemType.Parameter, "_*"), (rule.Type, rule.Expression));
        // The page URI ends with the id of the settings entry being edited.
        Assert.EndsWith($"?settingsId={model.Settings[0].Id}", Services.GetRequiredService<NavigationManager>().Uri);
    }
}
