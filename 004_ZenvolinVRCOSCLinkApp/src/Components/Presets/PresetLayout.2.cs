/*
 * Three preset layout choices: folders first, items first, or joined.
 */
namespace Zenvolin.VRC.OSCLink.App.Components.Presets;

public enum PresetLayout : int
{
    SplitFoldersFirst,
    SplitItemsFirst,
    Joined
}
