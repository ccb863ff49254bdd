using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus;

/// <summary>
///  Provides a coding-time definition of a menu structure which acts as a first-order menu component.
/// </summary>
public class BuiltinMenu : IMenu
{
    /// <inheritdoc/>
    public required string Id { get; set; }

    /// <inheritdoc/>
    IReadOnlyList<IMenuControl> IMenu.Controls => Controls;

    /// <inheritdoc cref="IMenu.Controls"/>
    public List<IMenuControl> Controls { get; } = [];
}
