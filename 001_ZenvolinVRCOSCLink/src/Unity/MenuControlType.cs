namespace Zenvolin.VRC.OSCLink.Unity;

/// <summary>
/// All avatar control types.
/// </summary>
public enum MenuControlType
{
    Button = 0,
    Toggle = 1,
    Radial = 2,
    TwoAxis = 3,
    FourAxis = 4,
    /// <summary>
    /// Explicit numbers keep each value fixed if members are reordered.
    /// </summary>
    Folder = 5,

    // The names of the game's SDK, which the menu views use.
    SubMenu = Folder,
    RadialPuppet = Radial,
    TwoAxisPuppet = TwoAxis,
    FourAxisPuppet = FourAxis,
}
