/*
 * Extension helpers that sort a BootstrapStyle into dark or light and turn it into a lowercase CSS
 * name fragment.
 */
using System.Collections.Frozen;

namespace Zenvolin.VRC.OSCLink.Razor.Services.Js;

public static class BootstrapStyleExtensions
{
    public static bool IsLight(this BootstrapStyle style)
    {
        return !IsDark(style);
    }

    public static bool IsDark(this BootstrapStyle style)
    {
        // Six named styles count as dark. Every other value, including undefined ones, counts as
        // light.
        return style switch
        {
            BootstrapStyle.Primary or BootstrapStyle.Danger or BootstrapStyle.Dark => true,
            BootstrapStyle.Secondary or BootstrapStyle.Success or BootstrapStyle.Info => true,
            _ => false,
        };
    }

    public static string CssName(this BootstrapStyle style)
    {
        return style.ToString().ToLower();
    }
}
