/*
 * Sets library options: a ShowTopRow flag and a chainable section renderer type.
 */
using Microsoft.AspNetCore.Components;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

public interface IRazorLibServiceConfig
{
    bool ShowTopRow { get; set; }

    IRazorLibServiceConfig UseSectionRenderer<T>() where T : ComponentBase;
}
