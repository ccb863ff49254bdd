namespace Zenvolin.VRC.OSCLink.App.Data.Presets;

/// <summary>
/// Represents a parameter defined on an avatar
/// </summary>
public record PresetParameter
{
    /// <summary>
    /// Name of the parameter
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Value of the parameter
    /// </summary>
    public float Value { get; set; }

    /// <summary>
    /// List of menus this parameter belongs to
    /// </summary>
    public List<PresetParameterMenu> Menus { get; set; } = [];
}
