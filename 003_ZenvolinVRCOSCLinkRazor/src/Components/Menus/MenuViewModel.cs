using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Zenvolin.VRC.OSCLink.Shared.Extensions;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus;

/// <summary>
///  Provides a model to manage menus and controls.
/// </summary>
public class MenuViewModel
{
    /// <summary>
    ///  The root menu that can always be navigated to.
    /// </summary>
    public BuiltinMenu Root { get; }

    private readonly ResourceAssetCollection assets;
    private readonly Dictionary<string, IMenu> menuLookup;
    private readonly Dictionary<string, IMenuFolderControl> menuControlLookup;
    private readonly Dictionary<string, MenuResource> resourceLookup;

    public MenuViewModel(ResourceAssetCollection assetsCollection, MenuDescriptor? descriptor)
    {
        // The root uses an empty ID and is not added to menuLookup, so HasMenu("") is false unless
        // a descriptor menu uses that ID.
        Root = new BuiltinMenu() { Id = "" };
        assets = assetsCollection;

        // ToDictionary throws on duplicate menu or resource IDs in the descriptor.
        menuLookup = descriptor?.Menus.Cast<IMenu>().ToDictionary(x => x.Id) ?? new();
        resourceLookup = descriptor?.Resources.ToDictionary(x => x.Id) ?? new();
        // The first descriptor menu is treated as the expressions root.
        AddBuiltinMenus(descriptor?.Menus.FirstOrDefault());

        // Built after the built-in menus are added so the Tools folder is indexed too; of two folders
        // pointing at the same submenu, the first one found stands for it.
        menuControlLookup =
            Root
            .Walk(GetMenu)
            .Select(x => x.Control)
            .OfType<IMenuFolderControl>()
            .Where(x => x.SubMenu != null)
            .DistinctBy(x => x.SubMenu)
            .ToDictionary(x => x.SubMenu!);
    }

    /// <summary>
    ///  Checks if the specified menu ID is valid.
    ///  Accounts for nulls for nullable checks.
    /// </summary>
    public bool HasMenu([NotNullWhen(true)] string? id) => id != null && menuLookup.ContainsKey(id);

    public IMenu? GetMenu(string? id)
    {
        if (id is null)
            return null;

        return menuLookup.GetValueOrDefault(id);
    }

    public IMenuFolderControl? GetMenuControl(string? id)
    {
        if (id is null)
            return null;

        return menuControlLookup.GetValueOrDefault(id);
    }

    public MenuResource? GetResource(string? id)
    {
        if (id is null)
            return null;

        return resourceLookup.GetValueOrDefault(id);
    }

    /// <summary>
    ///  Create and add a built-in menu.
    /// </summary>
    private BuiltinMenu AddMenu(string id)
    {
        var menu = new BuiltinMenu { Id = id };
        // Indexer assignment lets a built-in ID replace a descriptor menu with the same ID.
        menuLookup[menu.Id] = menu;
        return menu;
    }

    private string Vrc3Icon(string name)
    {
        // Goes through the asset collection so the returned path is the one the app serves for
        // that file.
        return assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/" + name + ".png"];
    }

    private void AddBuiltinMenus(Unity.Menu? expressionsRoot)
    {
        // Sorted in the order they're added
        AddToolsMenu();

        if (expressionsRoot != null)
            Root.Controls.Add(new FolderMenuControlModel
            {
                Name = "Expressions",
                SubMenu = expressionsRoot.Id,
                Icon = Vrc3Icon("BSX_GM_Expressions")
            });

    }

    private void AddToolsMenu()
    {
        var menu = AddMenu("tools");

        Root.Controls.Add(new FolderMenuControlModel
        {
            Name = "Tools",
            SubMenu = menu.Id,
            Icon = Vrc3Icon("BSX_GM_Tools")
        });

        menu.Controls.Add(new BuiltinMenuControl()
        {
            Name = "Mute",
            Component = typeof(Controls.MuteMenuControl),
        });

        menu.Controls.Add(new BuiltinMenuControl()
        {
            Name = "Movement",
            Component = typeof(Controls.MovementMenuControl),
        });

        menu.Controls.Add(new BuiltinMenuControl()
        {
            Name = "Direction",
            Component = typeof(Controls.RotationMenuControl)
        });
    }
}
