/*
 * Lists eight Bootstrap color styles and maps each to a dark or light flag and a lowercase CSS
 * name, e.g. Primary gives "primary".
 */
namespace Zenvolin.VRC.OSCLink.Razor.Services.Js;

public enum BootstrapStyle
{
    Primary,
    Secondary,
    Success,
    Danger,
    Warning,
    Info,
    Light,
    Dark
}

public static class BootstrapStyleExtensions
{
    public static bool IsLight(this BootstrapStyle style) => !IsDark(style);
    /// <summary>
    /// Secondary, Success, Info, Light and Dark count as dark, so IsLight is true only for Primary,
    /// Danger and Warning.
    /// </summary>
    public static bool IsDark(this BootstrapStyle style) => style is BootstrapStyle.Secondary or BootstrapStyle.Success
        or BootstrapStyle.Info or BootstrapStyle.Light or BootstrapStyle.Dark;
    public static string CssName(this BootstrapStyle style) => style.ToString().ToLower();
}
