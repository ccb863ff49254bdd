using Zenvolin.VRC.OSCLink.App.Data.Presets;

namespace Zenvolin.VRC.OSCLink.App.Data.Common;

/// <summary>
/// An entry of the presets list: a preset or a folder, ordered within its folder.
/// </summary>
public interface IPresetItem
{
    int Order { get; set; }
    string Name { get; set; }
    int? CategoryId { get; set; }
    PresetCategory? Category { get; set; }
}
