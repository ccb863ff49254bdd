/*
 * Enumerates Bootstrap contextual colour styles, starting with Default.
 */
namespace Zenvolin.VRC.OSCLink.Razor.Services.Js;

public enum BootstrapStyle
{
    Default,
    Primary,
    Secondary,
    Info,
    Warning,
    Danger,
    Success,
    Dark,
    Light
}
