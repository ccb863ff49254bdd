/*
 * Bootstrap colour variants, with Default as the zero value.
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
