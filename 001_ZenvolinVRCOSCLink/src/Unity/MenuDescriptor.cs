namespace Zenvolin.VRC.OSCLink.Unity;

/// <summary>
/// Main container for menu data, for a single avatar.
/// </summary>
public class MenuDescriptor
{
    /// <summary>
    /// GetRoot treats the first menu as the root; Ids must be unique for Walk and Find.
    /// </summary>
    public List<Menu> Menus { get; set; } = null!;
}

/// <summary>
/// Represents a menu of controls.
/// </summary>
public class Menu : IMenu
{
    public string Id { get; set; } = null!;
    public List<MenuControl> Controls { get; set; } = null!;

    /// <summary>
    /// Exposes the same list to IMenu consumers as a read-only view.
    /// </summary>
    IReadOnlyList<IMenuControl> IMenu.Controls => Controls;
}

/// <summary>
/// Represents a button, selector, toggle etc., commonly found in VRChat's Expression's Menu.
/// </summary>
public class MenuControl : IMenuControl
{
    public string Name { get; set; } = null!;

    /// <summary>
    /// Find descends only into Folder controls that also have a SubMenu.
    /// </summary>
    public MenuControlType Type { get; set; }

    /// <summary>
    /// The id of a sub menu to be assigned to this control, causes this menu to be a folder.
    /// </summary>
    public string? SubMenu { get; set; }
}
