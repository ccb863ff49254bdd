namespace Zenvolin.VRC.OSCLink.Unity;

/// <summary>
/// All avatar control types.
/// </summary>
public enum MenuControlType
{
    Button = 0,
    Toggle = 1,
    RadialPuppet = 2,
    TwoAxisPuppet = 3,
    FourAxisPuppet = 4,
    /// <summary>
    /// Explicit numbers keep each value fixed if members are reordered.
    /// </summary>
    SubMenu = 5,
}
