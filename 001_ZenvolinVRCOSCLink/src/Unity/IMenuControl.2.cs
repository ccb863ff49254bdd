namespace Zenvolin.VRC.OSCLink.Unity;

/// <summary>
/// Name is the path segment used when walking and searching menus.
/// </summary>
public interface IMenuControl
{
    /// <summary>
    /// The name of the control.
    /// </summary>
    public string? Name { get; }
}

public interface IMenuFolderControl : IMenuControl
{
    /// <summary>
    /// If the control is a folder, then it can contain a submenu.
    /// </summary>
    public string? SubMenu { get; }
}
