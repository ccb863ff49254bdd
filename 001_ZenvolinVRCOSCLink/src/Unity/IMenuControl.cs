namespace Zenvolin.VRC.OSCLink.Unity;

/// <summary>
/// An abstraction over a <see cref="MenuControl"/>, or any other domain that has a concept of menu controls, (buttons, toggles, folders)
/// </summary>
public interface IMenuControl
{
    /// <summary>
    /// May contain rich text tags; Find strips them before comparing.
    /// </summary>
    string Name { get; }
}

/// <summary>
/// An abstraction over a menu control that represents a menu folder, or any other survariant.
/// </summary>
public interface IMenuFolderControl : IMenuControl
{
    /// <summary>
    /// Id of the menu to descend into; null means there is no submenu to walk.
    /// </summary>
    string? SubMenu { get; }
}
