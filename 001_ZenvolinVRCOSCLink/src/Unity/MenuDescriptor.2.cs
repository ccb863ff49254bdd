/*
 * Plain settable models for a menu descriptor: menus with their controls, control labels and
 * embedded resources.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Zenvolin.VRC.OSCLink.Unity;
public class MenuDescriptor
{
    public List<Menu>? Menus { get; set; }
    public List<MenuResource>? Resources { get; set; }
    /// <summary>
    /// The default matches SharedConstants.MenuDescriptorVersion, written out as text.
    /// </summary>
    public string Version { get; set; } = "1.1";
}

[DebuggerDisplay("{Id}")]
public class Menu : IMenu
{
    /// <summary>
    /// Defaults to an empty string rather than null.
    /// </summary>
    public string Id { get; set; } = "";
    public List<MenuControl>? Controls { get; set; }
    /// <summary>
    /// Returns the same list object rather than a copy, so changes to Controls show through
    /// IMenu.Controls, and null stays null.
    /// </summary>
    IReadOnlyList<IMenuControl>? IMenu.Controls => Controls;
}

[DebuggerDisplay("{Label,nq}")]
public class MenuControlLabel
{
    public string? Icon { get; set; }
    public string? Label { get; set; }

    public bool IsEmpty()
    {
        // A label counts as empty only when both the text and the icon are missing.
        return string.IsNullOrEmpty(Label) && string.IsNullOrEmpty(Icon);
    }
}

[DebuggerDisplay("{Id} {MimeType}")]
public class MenuResource
{
    public string Id { get; set; } = "";
    public string MimeType { get; set; } = "";
    public string? Data { get; set; }
}
