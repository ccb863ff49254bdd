/*
 * Holds the state of the presets screen: the chosen avatar, the folder being viewed, its
 * breadcrumb trail, and one combined list of that folder's presets and subfolders. SetAvatarAsync
 * picks the avatar and clears every list. NavigateAsync then loads one folder from the database,
 * rebuilds the combined list and crumbs, and raises Reloaded. Create methods change the in-memory
 * lists first so the new item shows at once, and only then persist. Each database operation opens
 * and disposes its own context from the factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.HighPerformance.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.DependencyInjection.Extensions;
using Zenvolin.Utilities;
using Zenvolin.Utilities.Formatting;
using Zenvolin.VRC.OSCLink.App.Data;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.App.Services.Osc;
using Zenvolin.VRC.OSCLink.App.Services.Presets;
using Zenvolin.VRC.OSCLink.App.Services.Settings;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets;

/// <summary>
/// Provides a service for managing presets and categories.
/// </summary>
public class PresetsViewModel
{
    private readonly IDbContextFactory<AppDbContext> dbf;
    private readonly UserPrefs userPrefs;
    private readonly PresetsService service;
    private readonly OscServerManager osc;
    
    /// <summary>
    /// Preference key for the layout. NavigateAsync reads it on every navigation and SetLayoutAsync
    /// writes it.
    /// </summary>
    private const string PREF_PRESET_LAYOUT = "preset-layout";

    public PresetsViewModel(
        IDbContextFactory<AppDbContext> dbf,
        UserPrefs userPrefs,
        PresetsService service,
        OscServerManager osc)
    {
        this.dbf = dbf;
        this.userPrefs = userPrefs;
        this.service = service;
        this.osc = osc;
        
        _presets = [];
        _categories = [];
        _items = [];

        Crumbs = [];
    }

    public Avatar? CurrentAvatar { get; private set; }
    public PresetCategory? CurrentCategory { get; private set; }
    public List<PresetCategory> Crumbs { get; private set; }

    /// <summary>
    /// Holds the enum's default value until NavigateAsync first reads the saved preference.
    /// </summary>
    public PresetLayout Layout { get; private set; }

    private List<Preset> _presets;
    private List<PresetCategory> _categories;
    /// <summary>
    /// Built from _presets and _categories by ArrangeItems. UpdateArrangementAsync writes its order
    /// back as each item's Order.
    /// </summary>
    private List<IPresetItem> _items;
    
    public IReadOnlyList<Preset> Presets => _presets;
    public IReadOnlyList<PresetCategory> Categories => _categories;
    public IReadOnlyList<IPresetItem> Items => _items;

    /// <summary>
    /// Raised only at the end of NavigateAsync, not after creates or deletes.
    /// </summary>
    public event Action? Reloaded;

    public async Task<Preset> CreatePresetAsync()
    {
        // RecordStateAsync below needs the running server's state client, so both checks come
        // before anything changes.
        if (osc.Server == null)
            throw new Exception("OSC must be running");
     
        if (CurrentAvatar == null)
            throw new Exception("Avatar must be loaded");
        
        // Order = Items.Count puts the preset after every shown item; with 3 items it gets Order
        // 3. The name is made unique only among presets in the current folder.
        var preset = new Preset
        {
            Name = "New preset".DeduplicateName(Presets.Select(x => x.Name)),
            Order = Items.Count,
            Avatar = CurrentAvatar,
            CategoryId = CurrentCategory?.Id
        };

        // State is recorded before the lists are touched, so if recording throws, nothing is
        // added.
        await service.RecordStateAsync(preset, osc.Server.Sync.StateClient);
        
        // Update items immediately to make an added item instantly available
        _presets.Add(preset);
        ArrangeItems();
        // Keeps the cached folder's own Presets collection in step with the lists.
        CurrentCategory?.Presets.Add(preset);
        
        // Save in database
        await using var db = await dbf.CreateDbContextAsync();
        // The avatar may be one SetAvatarAsync built without saving, so it is added before the
        // preset that references it.
        await EnsureAvatarSaved(db, preset.Avatar);
        // Update attaches the detached graph: an entity with no key value set is inserted and one
        // with a key is updated.
        db.Update(preset);
        await db.SaveChangesAsync();
        return preset;
    }

    public async Task SavePresetsAsync(IEnumerable<Preset> presets)
    {
        // Save in database
        await using var db = await dbf.CreateDbContextAsync();
        db.Presets.UpdateRange(presets);
        await db.SaveChangesAsync();
    }
    
    public async Task SaveCategoriesAsync(IEnumerable<PresetCategory> categories)
    {
        // Save in database
        await using var db = await dbf.CreateDbContextAsync();
        db.PresetCategories.UpdateRange(categories);
        await db.SaveChangesAsync();
    }
    
    public async Task SaveItemsAsync(IEnumerable<IPresetItem> items)
    {
        // Save in database
        await using var db = await dbf.CreateDbContextAsync();
        // UpdateRange on the context rather than a set accepts a mix of presets and folders, each
        // by its own runtime type.
        db.UpdateRange(items);
        await db.SaveChangesAsync();
    }
    
    public async Task DeletePresetAsync(Preset preset)
    {
        // Removal from _items doubles as the existence check: an item not in the current folder is
        // neither removed nor deleted.
        if (!_items.Remove(preset))
            return;
        _presets.Remove(preset);
        
        // Save in database
        await using var db = await dbf.CreateDbContextAsync();
        db.Remove(preset);
        await db.SaveChangesAsync();
    }
    
    public async Task DeleteCategoryAsync(PresetCategory category)
    {
        if (!_items.Remove(category))
            return;
        _categories.Remove(category);

        // Save in database
        await using var db = await dbf.CreateDbContextAsync();
        // The folder is reloaded with its Settings so both rows are tracked and removed in the
        // same save.
        category = await db.PresetCategories.Include(x => x.Settings).SingleAsync(x => x.Id == category.Id);
        db.Remove(category.Settings);
        db.Remove(category);
        await db.SaveChangesAsync();
    }
    
    public async Task<PresetCategory?> CreateCategoryAsync()
    {
        if (CurrentAvatar == null)
            throw new Exception("Avatar must be loaded");
        
        // The folder's settings are created with it and tied to the same avatar.
        var category = new PresetCategory
        {
            Name = "New folder".DeduplicateName(Categories.Select(x => x.Name)),
            Order = Items.Count,
            Avatar = CurrentAvatar,
            CategoryId = CurrentCategory?.Id,
            Settings = new()
            {
                Avatar = CurrentAvatar
            }
        };
        
        // Update items immediately to make an added item instantly available
        _categories.Add(category);
        ArrangeItems(); 
        CurrentCategory?.SubCategories?.Add(category);

        // Save in database
        await using var db = await dbf.CreateDbContextAsync();
        await EnsureAvatarSaved(db, category.Avatar);
        db.Update(category);
        await db.SaveChangesAsync();
        return category;
    }

    public async Task SetAvatarAsync(string? avatarId)
    {
        await using var db = await dbf.CreateDbContextAsync();
        // A null id clears the avatar. An unknown id yields a new Avatar that is saved only when
        // the first preset or folder is created.
        CurrentAvatar = avatarId == null ? null : (await db.Avatars.FindAsync(avatarId)) ?? new Avatar(avatarId);
        
        // Reset state for re-navigation
        _presets = [];
        _categories = [];
        _items = [];
        // CurrentCategory is kept and Reloaded is not raised, so callers must call NavigateAsync
        // next to load content.
        Crumbs = [];
    }
    
    public async Task NavigateAsync(int? categoryId)
    {
        this.Layout = await userPrefs.GetAsync<PresetLayout>(PREF_PRESET_LAYOUT);
        
        var db = await dbf.CreateDbContextAsync();
        // try/finally disposes the context even if a query or a Reloaded handler throws.
        try
        {
            // When this yields null, the queries below select root-level items that have no parent
            // folder.
            CurrentCategory = await db.PresetCategories.FindAsync(categoryId);
            _categories = await db.PresetCategories
                .Where(x => x.Avatar == CurrentAvatar && x.Category == CurrentCategory)
                .OrderBy(x => x.Order)
                .ToListAsync();
            _presets = await db.Presets
                .Where(x => x.Avatar == CurrentAvatar && x.Category == CurrentCategory)
                .OrderBy(x => x.Order)
                .ToListAsync();
            ArrangeItems();
            // Reuses the same context to walk up the parent chain.
            Crumbs = await GetParentCategories(db);
            Reloaded?.Invoke();
        }
        finally
        {
            await db.DisposeAsync();   
        }
    }

    /// <summary>
    /// Reloads the current category from the database.
    /// </summary>
    public async Task ReloadAsync()
    {
        await NavigateAsync(CurrentCategory?.Id);
    }

    /// <summary>
    /// Changes the preset layout in use and saves it in preferences.
    /// </summary>
    /// <param name="layout">Preset layout</param>
    public async Task SetLayoutAsync(PresetLayout layout)
    {
        // An unchanged layout returns early with no rebuild and no preference write.
        if (layout == this.Layout)
            return;
        this.Layout = layout;
        ArrangeItems();
        await userPrefs.SaveAsync(PREF_PRESET_LAYOUT, layout);
    }

    /// <summary>
    /// Updates orders and saves changes to the database.
    /// </summary>
    public async Task UpdateArrangementAsync()
    {
        // Callers change Order values, for example after a drag. The lists are sorted by them,
        // arranged by layout, then renumbered by position, so orders 0, 5, 5 become 0, 1, 2.
        _presets.Sort((a, b) => a.Order.CompareTo(b.Order));
        _categories.Sort((a, b) => a.Order.CompareTo(b.Order));
        ArrangeItems();
        
        // Gives each item its position in _items as its new Order.
        _items.ForEach((x, i) => x.Order = i);
        
        await using var db = await dbf.CreateDbContextAsync();
        db.Presets.UpdateRange(_presets);
        db.PresetCategories.UpdateRange(_categories);
        await db.SaveChangesAsync();
    }

    public async Task EnsureAvatarSaved(AppDbContext db, Avatar avatar)
    {
        // This only stages the avatar for insertion. The caller's SaveChangesAsync writes it
        // together with the item.
        if (await db.Avatars.ContainsAsync(avatar))
            return;
        
        db.Avatars.Add(avatar);
    }

    private void ArrangeItems()
    {
        // SplitItemsFirst lists presets before folders, and the default lists folders before
        // presets. Joined interleaves them by Order: a preset with Order 0 comes before a folder
        // with Order 1.
        _items = this.Layout switch
        {
            PresetLayout.SplitItemsFirst => _presets.Concat<IPresetItem>(_categories).ToList(),
            PresetLayout.Joined => _categories.Concat<IPresetItem>(_presets).OrderBy(x => x.Order).ToList(),
            _ => _categories.Concat<IPresetItem>(_presets).ToList(),
        };
    }
    
    /// <summary>
    /// Gets a count of how many items are in a category.
    /// </summary>
    public async Task<int> GetItemCountAsync(int? categoryId)
    {
        // The open folder is answered from memory without a query.
        if (categoryId == CurrentCategory?.Id)
            return Items.Count;
        
        await using var db = await dbf.CreateDbContextAsync();
        // The root level is shared by every avatar, so only the current avatar's items count.
        var presetCount = await db.Presets.CountAsync(x => x.Avatar == CurrentAvatar && x.CategoryId == categoryId);
        var folderCount = await db.PresetCategories.CountAsync(x => x.Avatar == CurrentAvatar && x.CategoryId == categoryId);
        return presetCount + folderCount;
    }
    
    /// <summary>
    /// Walks from the current folder up through its parents. Inserting at the front puts the
    /// root-most folder first: C inside B inside A gives [A, B, C]. The walk stops at a folder with
    /// no parent or at a parent id that is not found.
    /// </summary>
    private async Task<List<PresetCategory>> GetParentCategories(AppDbContext db)
    {
        var results = new List<PresetCategory>();
        var current = CurrentCategory;
        while (current != null)
        {
            results.Insert(0, current);
            if (current.CategoryId == null)
                return results;
            
            current = await db.PresetCategories.FindAsync(current.CategoryId);
        }

        return results;
    }
    
    #region Dependency Injection
    /// <summary>
    /// Builds the view model with its constructor arguments resolved from the given service
    /// provider.
    /// </summary>
    public static PresetsViewModel Create(IServiceProvider services) => ActivatorUtilities.CreateInstance<PresetsViewModel>(services);
    #endregion
}
