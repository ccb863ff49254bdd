using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus;

/// <summary>
/// A model of a folder control. 
/// </summary>
public class FolderMenuControlModel : IMenuFolderControl
{
    public required string Name { get; set; }
    /// <summary>
    /// Id of the submenu this folder opens; MenuView passes it on as SubMenu.
    /// </summary>
    public required string SubMenu { get; set; }
    public string? Icon { get; set; }
}
