/*
 * Holds the state of a preset browser for one avatar: the open folder, its presets and subfolders,
 * a merged item list ordered by the chosen layout, a breadcrumb path and a stack of settings.
 * SetAvatarAsync clears this state, and NavigateAsync then loads a folder, rebuilds items, crumbs
 * and settings, and raises Reloaded. The create, delete and arrange methods change the in-memory
 * lists first and then persist through a new short-lived context from the factory. Entities are
 * therefore detached between calls and are saved with Update. _items is a derived copy, so
 * ArrangeItems must run after any change to the preset list, the folder list or Layout.
 */
using CommunityToolkit.HighPerformance;
using Zenvolin.Utilities;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Zenvolin.VRC.OSCLink.App.Components.Pages;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.App.Services.Osc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.VRC.OSCLink.App.Data;
using Zenvolin.VRC.OSCLink.App.Services.Presets;
using Zenvolin.VRC.OSCLink.App.Services.Settings;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets;

public class PresetsViewModel(IDbContextFactory<AppDbContext> dbf, UserPrefs userPrefs, PresetsService service, OscServerManager osc)
{
    private List<Preset> _presets = new();
    private List<PresetCategory> _categories = new();
    /// <summary>
    /// Rebuilt by ArrangeItems from _presets and _categories; the delete methods remove from both
    /// lists so the two stay in step.
    /// </summary>
    private List<IPresetItem> _items = new();

    public Avatar? CurrentAvatar { get; private set; }
    public PresetCategory? CurrentCategory { get; private set; }
    public List<PresetSettings> Settings { get; private set; } = new();
    public List<PresetCategory> Crumbs { get; private set; } = new();
    public PresetLayout Layout { get; private set; }
    
    public IReadOnlyList<Preset> Presets => _presets;
    public IReadOnlyList<PresetCategory> Categories => _categories;
    public IReadOnlyList<IPresetItem> Items => _items;

    /// <summary>
    /// Prefers the name reported by the running OSC session, falls back to the stored avatar id,
    /// and is null when neither is available.
    /// </summary>
    public string? AvatarName => osc.Server?.Sync.StateClient.Session?.State.AvatarName ?? CurrentAvatar?.Id;
    public event Action? Reloaded;

    /// <summary>
    /// Needs a running OSC server and a loaded avatar. Order = Items.Count puts the preset after
    /// every current item: with 3 items it gets Order 3. RecordStateAsync fills it from the live
    /// OSC state before anything is saved.
    /// </summary>
    public async Task<Preset> CreatePresetAsync()
    {
        if (osc.Server is null)
            throw new Exception("OSC must be running");
        if (CurrentAvatar == null)
            throw new Exception("Avatar must be loaded");

        var preset = new Preset
        {
            Name = "New preset".DeduplicateName(Presets.Select(x => x.Name)),
            Order = Items.Count,
            Avatar = CurrentAvatar,
            CategoryId = CurrentCategory?.Id
        };
        await service.RecordStateAsync(preset, osc.Server.Sync.StateClient);

        _presets.Add(preset);
        ArrangeItems();
        // Keeps the open folder's navigation collection consistent with _presets without a reload.
        CurrentCategory?.Presets.Add(preset);
        
        await using var db = await dbf.CreateDbContextAsync();
        // The avatar may have been created unsaved by SetAvatarAsync, so it is added first and
        // inserted together with the preset.
        await EnsureAvatarSaved(db, preset.Avatar, CancellationToken.None);
        db.Update(preset);
        await db.SaveChangesAsync();
        return preset;
    }

    public async Task DeletePresetAsync(Preset preset, CancellationToken ct = default)
    {
        // Removing from _items doubles as a membership check: an item that is not in the current
        // view is ignored, and nothing is deleted.
        if (!_items.Remove(preset))
            return;
        
        _presets.Remove(preset);

        await using var db = await dbf.CreateDbContextAsync(ct);
        db.Remove(preset);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Streams the current avatar's presets from every folder, not only the open one. The context
    /// stays open until enumeration ends.
    /// </summary>
    public async IAsyncEnumerable<Preset> GetAllPresets([EnumeratorCancellation] CancellationToken ct = default)
    {
        await using var db = await dbf.CreateDbContextAsync(ct);
        await foreach (var x in db.Presets
                           .Where(x => x.Avatar == CurrentAvatar)
                           .AsAsyncEnumerable()
                           .WithCancellation(ct))
        {
            yield return x;
        }
    }

    /// <summary>
    /// Unlike presets, needs no OSC server. Each folder gets its own PresetSettings row, created
    /// with it.
    /// </summary>
    public async Task<PresetCategory> CreateCategoryAsync(CancellationToken ct = default)
    {
        if (CurrentAvatar is null)
            throw new Exception("Avatar must be loaded");

        var category = new PresetCategory
        {
            Name = "New folder".DeduplicateName(Categories.Select(x => x.Name)),
            Order = Items.Count,
            Avatar = CurrentAvatar,
            CategoryId = CurrentCategory?.Id,
            Settings = new PresetSettings { Avatar = CurrentAvatar }
        };
        
        _categories.Add(category);
        ArrangeItems();
        // SubCategories may be null here, in which case only _categories is updated.
        CurrentCategory?.SubCategories?.Add(category);

        await using var db = await dbf.CreateDbContextAsync(ct);
        await EnsureAvatarSaved(db, category.Avatar, ct);
        db.Update(category);
        await db.SaveChangesAsync(ct);
        return category;
    }

    public async Task DeleteCategoryAsync(PresetCategory category, CancellationToken ct = default)
    {
        if (!_items.Remove(category))
            return;
        
        _categories.Remove(category);

        await using var db = await dbf.CreateDbContextAsync(ct);
        // Reloaded with Settings included so the owned settings row is deleted along with the
        // folder. SingleAsync throws if the id is not in the database.
        category = await db.PresetCategories
                          .Include(x => x.Settings)
                          .SingleAsync(x => x.Id == category.Id, ct);
        db.Remove(category.Settings);
        db.Remove(category);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Update stages the detached entity, and what it references, as changed in a new context.
    /// </summary>
    public async Task SaveAsync(object entity, CancellationToken ct = default)
    {
        await using var db = await dbf.CreateDbContextAsync(ct);
        db.Update(entity);
        await db.SaveChangesAsync(ct);
    }
    
    public async Task SaveRangeAsync(IEnumerable<object> entities, CancellationToken ct = default)
    {
        await using var db = await dbf.CreateDbContextAsync(ct);
        db.UpdateRange(entities);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Returns the stored settings for the avatar and folder pair, or a new unsaved one. Both get
    /// Avatar and Category assigned. A null avatar with a null folder selects the global level.
    /// </summary>
    private static async Task<PresetSettings> FindSettingAsync(AppDbContext db, Avatar? avatar, PresetCategory? category, CancellationToken ct = default)
    {
        var setting = await db.PresetSettings
                          .FirstOrDefaultAsync(x => x.Avatar == avatar && x.Category == category, ct)
                      ?? new PresetSettings();
        setting.Avatar = avatar;
        setting.Category = category;
        return setting;
    }

    public async Task SetAvatarAsync(string? avatarId, CancellationToken ct = default)
    {
        await using var db = await dbf.CreateDbContextAsync(ct);
        // An id that is not in the database yields an unsaved Avatar, which EnsureAvatarSaved
        // stores on the first create. The lists are emptied until NavigateAsync refills them;
        // Layout and CurrentCategory are left as they are.
        CurrentAvatar = avatarId is null ? null : await db.Avatars.FindAsync([avatarId], ct) ?? new Avatar(avatarId);
        _presets = new();
        _categories = new();
        _items = new();
        Crumbs = new();
    }

    public async Task NavigateAsync(int? categoryId, CancellationToken ct = default)
    {
        // Layout is read before ArrangeItems runs below, so items follow the saved preference.
        Layout = await userPrefs.GetAsync<PresetLayout>(PREF_PRESET_LAYOUT, ct);
        await using var db = await dbf.CreateDbContextAsync(ct);

        // A null or unknown id finds nothing, leaving CurrentCategory null, which is the root
        // level.
        CurrentCategory = await db.PresetCategories
            .Include(x => x.Settings)
            .FirstOrDefaultAsync(x => x.Id == categoryId, ct);

        // With CurrentCategory null, this matches the avatar's root-level folders.
        _categories = await db.PresetCategories
            .Where(x => x.Avatar == CurrentAvatar)
            .Where(x => x.Category == CurrentCategory)
            .OrderBy(x => x.Order)
            .ToListAsync(ct);

        _presets = await db.Presets
            .Where(x => x.Avatar == CurrentAvatar)
            .Where(x => x.Category == CurrentCategory)
            .OrderBy(x => x.Order)
            .ToListAsync(ct);

        ArrangeItems();

        // Get category hierarchy
        Crumbs = await GetParentCategories(db);
        // Settings run from broadest to narrowest. The two inserts at index 0 put the global level
        // before the avatar level. With two crumbs the list is: global, avatar, root folder,
        // subfolder.
        Settings = Crumbs.Select(x => x.Settings).ToList();
        Settings.Insert(0, await FindSettingAsync(db, CurrentAvatar!, null, ct));
        Settings.Insert(0, await FindSettingAsync(db, null, null, ct));
        // Raised only after every property has been refreshed.
        Reloaded?.Invoke();
    }

    public async Task ReloadAsync(CancellationToken ct = default)
        => await NavigateAsync(CurrentCategory?.Id, ct);

    public async Task SetLayoutAsync(PresetLayout layout, CancellationToken ct = default)
    {
        // An unchanged layout returns without rearranging or writing the preference.
        if (layout == Layout)
            return;
        Layout = layout;
        ArrangeItems();
        await userPrefs.SaveAsync(PREF_PRESET_LAYOUT, layout, ct);
    }

    /// <summary>
    /// Sorts both lists by the Order values set by the UI, rebuilds _items, then renumbers every
    /// item 0..n-1 in the merged order. In Joined, folder A at 5 and presets P at 0 and Q at 2
    /// become P=0, Q=1, A=2.
    /// </summary>
    public async Task UpdateArrangementAsync(CancellationToken ct = default)
    {
        _presets.Sort((a, b) => a.Order.CompareTo(b.Order));
        _categories.Sort((a, b) => a.Order.CompareTo(b.Order));
        ArrangeItems();
        _items.ForEach((x, i) => x.Order = i);

        await using var db = await dbf.CreateDbContextAsync(ct);
        db.Presets.UpdateRange(_presets);
        db.PresetCategories.UpdateRange(_categories);
        await db.SaveChangesAsync(ct);
    }
    
    /// <summary>
    /// ContainsAsync checks by key. Add only stages the insert; the caller's SaveChangesAsync
    /// writes it.
    /// </summary>
    public async Task EnsureAvatarSaved(AppDbContext db, Avatar avatar, CancellationToken ct)
    {
        if (!await db.Avatars.ContainsAsync(avatar, ct))
            db.Avatars.Add(avatar);
    }

    /// <summary>
    /// SplitItemsFirst puts presets before folders, and Joined interleaves them by Order. Any other
    /// layout puts folders first. Inside each list, the existing Order-sorted sequence is kept.
    /// </summary>
    private void ArrangeItems()
    {
        _items = Layout switch
        {
            PresetLayout.SplitItemsFirst
                => _presets
                    .Cast<IPresetItem>().Concat(_categories)
                    .ToList(),
            PresetLayout.Joined
                => _categories
                    .Cast<IPresetItem>().Concat(_presets)
                    .OrderBy(x => x.Order)
                    .ToList(),
            _ => _categories
                .Cast<IPresetItem>().Concat(_presets)
                .ToList()
        };
    }

    public async Task<int> GetItemCountAsync(int? categoryId, CancellationToken ct = default)
    {
        // The open folder is answered from memory without a query.
        if (categoryId == CurrentCategory?.Id)
            return Items.Count;

        await using var db = await dbf.CreateDbContextAsync(ct);
        // The root level is shared by every avatar, so only the current avatar's items count.
        var presetCount = await db.Presets
            .CountAsync(x => x.Avatar == CurrentAvatar && x.CategoryId == categoryId, ct);
        var subCategoryCount = await db.PresetCategories
            .CountAsync(x => x.Avatar == CurrentAvatar && x.CategoryId == categoryId, ct);
        // Counts only direct presets and subfolders, not nested contents.
        return presetCount + subCategoryCount;
    }

    /// <summary>
    /// Walks up through CategoryId with one query per level. It inserts at the front, so the result
    /// runs from root to the current folder.
    /// </summary>
    private async Task<List<PresetCategory>> GetParentCategories(AppDbContext db)
    {
        var results = new List<PresetCategory>();
        PresetCategory? category = CurrentCategory;
        while (category is not null)
        {
            results.Insert(0, category);

            // Links the settings back to its folder if that reference was not loaded.
            category.Settings.Category ??= category;

            if (!category.CategoryId.HasValue)
                break;

            var parent = category;
            category = await db.PresetCategories
                .Include(x => x.Settings)
                .FirstAsync(x => x.Id == category.CategoryId);
            // Attaches the loaded parent to the child so the chain stays navigable in memory.
            parent.Category = category;
        }
        return results;
    }

    public static PresetsViewModel Create(IServiceProvider services)
        => ActivatorUtilities.CreateInstance<PresetsViewModel>(services);

    /// <summary>
    /// Key under which the layout preference is stored in UserPrefs.
    /// </summary>
    private const string PREF_PRESET_LAYOUT = "preset-layout";
}
