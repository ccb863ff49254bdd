using System.Diagnostics;

namespace Zenvolin.VRC.OSCLink.Unity;

/// <summary>
/// Root of a parameter menu descriptor.
/// </summary>
public class MenuDescriptor
{
    /// <summary>
    /// Default version for this type.
    /// </summary>
    public string Version { get; set; } = "1.1";

    /// <summary>
    /// List of menu pages.
    /// </summary>
    public List<Menu>? Menus { get; set; }

    /// <summary>
    /// List of OSC-Link resources, e.g. thumbnail images.
    /// </summary>
    public List<MenuResource>? Resources { get; set; }
}

/// <summary>
/// Describes a menu page.
/// </summary>
[DebuggerDisplay("{" + nameof(Id) + "}")]
public class Menu : IMenu
{
    /// <summary>
    /// Menu page identifier.
    /// </summary>
    public string Id { get; set; } = "";

    /// <summary>
    /// List of controls belonging to the menu page.
    /// </summary>
    public List<MenuControl>? Controls { get; set; }

    /// <summary>
    /// Exposes the same list through the read-only interface without copying, and passes null
    /// through. Consumers of IMenu therefore see every later change to Controls, and must handle a
    /// page with no control list at all. Adding or removing controls through IMenu is not possible
    /// because the interface returns IReadOnlyList.
    /// </summary>
    IReadOnlyList<IMenuControl>? IMenu.Controls => Controls;
}

/// <summary>
/// Describes a control belonging to a menu.
/// </summary>
[DebuggerDisplay("{" + nameof(Name) + ",nq}: Type={" + nameof(Type) + "}, Value={" + nameof(Value) + "}")]
public class MenuControl : IMenuFolderControl, IMenuControl
{
    /// <summary>
    /// Name of the control. Should not be empty.
    /// </summary>
    public string Name { get; set; } = "";

    /// <summary>
    /// Control type, e.g. <see cref="MenuControlType.SubMenu"/> or <see cref="MenuControlType.RadialPuppet"/>.
    /// </summary>
    public MenuControlType Type { get; set; }

    /// <summary>
    /// Image resource id for the control's icon.
    /// </summary>
    public string? Icon { get; set; }

    /// <summary>
    /// Menu page identifier this control points to.
    /// </summary>
    public string? SubMenu { get; set; }

    /// <summary>
    /// Name of the avatar parameter to modify when interacting with this control.
    /// This is part of the main OSC address specification, e.g. <c>/avatar/parameters/Param1</c>.
    /// </summary>
    public string? Parameter { get; set; }

    /// <summary>
    /// Value to set the parameter to.
    /// </summary>
    public float? Value { get; set; }

    /// <summary>
    /// List of subparameters to modify as well because the menu control's layout is dynamic.
    /// </summary>
    /// <remarks>
    /// OSC address specification on top of <see cref="Parameter"/>, e.g. <c>/avatar/parameters/SubParam2</c>.
    /// </remarks>
    public List<string>? SubParameters { get; set; }

    /// <summary>
    /// Control labels; text and icons that appear below the control.
    /// </summary>
    public List<MenuControlLabel>? Labels { get; set; }
}

/// <summary>
/// Describes a label (text and/or icon) that can appear below a control.
/// </summary>
[DebuggerDisplay("{" + nameof(Label) + ",nq}")]
public class MenuControlLabel
{
    /// <summary>
    /// Image resource id for the label's icon.
    /// </summary>
    public string? Icon { get; set; }

    /// <summary>
    /// Text on the label.
    /// </summary>
    public string? Label { get; set; }

    /// <summary>
    /// Checks if the structure is empty and holds no content.
    /// </summary>
    public bool IsEmpty() => string.IsNullOrEmpty(Label) && string.IsNullOrEmpty(Icon);
}

/// <summary>
/// Describes an asset that can be reused across the menu and its descriptor.
/// This is used to import images for menu controls in grid-mode.
/// </summary>
[DebuggerDisplay("{" + nameof(Id) + "} {" + nameof(MimeType) + "}")]
public class MenuResource
{
    /// <summary>
    /// Identifier used in control's reference.
    /// </summary>
    public string Id { get; set; } = "";

    /// <summary>
    /// Content type, e.g. image/png
    /// </summary>
    public string MimeType { get; set; } = "";

    /// <summary>
    /// Resource data as a text encoded data URI, e.g. base64 String.
    /// </summary>
    public string? Data { get; set; }
}
