namespace Zenvolin.VRC.OSCLink.App.Data.Presets;

/// <summary>
/// What a blacklist rule is matched against; stored as a number.
/// </summary>
public enum PresetBlacklistItemType
{
    /// <summary>
    /// The menu path of the parameter's controls, e.g. <c>Outfit/Hat</c>.
    /// </summary>
    Menu,

    /// <summary>
    /// The parameter's name.
    /// </summary>
    Parameter,
}
