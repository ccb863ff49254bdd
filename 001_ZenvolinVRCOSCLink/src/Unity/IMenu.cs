namespace Zenvolin.VRC.OSCLink.Unity;

/// <summary>
/// An abstraction over a <see cref="Menu"/>, or any other domain that has a concept of Menus and Controls.
/// </summary>
public interface IMenu
{
    /// <summary>
    /// Key used to resolve a control's SubMenu id.
    /// </summary>
    string Id { get; }
    /// <summary>
    /// Null is allowed; the walkers treat it as having no controls.
    /// </summary>
    IReadOnlyList<IMenuControl>? Controls { get; }
}
