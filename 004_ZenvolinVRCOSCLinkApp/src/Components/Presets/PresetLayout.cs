namespace Zenvolin.VRC.OSCLink.App.Components.Presets;

/// <summary>
/// Specifies how a Presets listing is layed out.
/// </summary>
public enum PresetLayout
{
    /// <summary>
    /// List folders first in a seperate container, then the presets submitted in a second/seperate container.
    /// </summary>
    SplitFoldersFirst,

    /// <summary>
    /// List presets first in a seperate container, then the folders submitted in a second/seperate container.
    /// </summary>
    SplitItemsFirst,

    /// <summary>
    /// List both folders and presets togther, with no seperation between them.
    /// </summary>
    Joined
}
