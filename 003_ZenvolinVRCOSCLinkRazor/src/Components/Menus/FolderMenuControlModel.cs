#nullable enable

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus
{
    using Zenvolin.VRC.OSCLink.Unity;

    /// <summary>
    /// Defines the properties of a control that represents a submenu.
    /// </summary>
    public class FolderMenuControlModel : IMenuFolderControl
    {
        /// <inheritdoc/>
        public required string Name { get; set; }

        /// <inheritdoc/>
        public required string SubMenu { get; set; }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        public string? Icon { get; set; }
    }
}
