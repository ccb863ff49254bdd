namespace Zenvolin.VRC.OSCLink.App.Data.Presets;

/// <summary>
/// Represents a menu option for a parameter
/// </summary>
public record PresetParameterMenu
{
    /// <summary>
    /// The names of the joined submenus, e.g. Outfit\Shoes
    /// </summary>
    public required List<string> Path { get; set; }

    /// <summary>
    /// If the parameter is a multi-parameter,
    /// this represents the index of the group the parameter belongs to
    /// </summary>
    /// <remarks>
    /// A multi-parameter is a parameter that is assigned multiple values.
    ///
    /// Single parameters do not have sub-parameters.
    /// </remarks>
    public int? SubParam { get; set; }
}
