/*
 * Compares the path of the current navigation URI with the path of an href resolved against the
 * base URI, either exactly or as a prefix. Query strings and fragments are ignored.
 */
using Microsoft.AspNetCore.Components;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

public static class NavManagerExtensions
{
    public static bool IsFullMatch(this NavigationManager nav, string href, bool ignoreCase = false)
    {
        href = nav.ToAbsoluteUri(href).AbsolutePath;
        var cmpType = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        return new Uri(nav.Uri).AbsolutePath.Equals(href, cmpType);
    }

    public static bool IsPrefixMatch(this NavigationManager nav, string href, bool ignoreCase = false)
    {
        href = nav.ToAbsoluteUri(href).AbsolutePath;
        var cmpType = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        // The prefix test is plain string-based, so href "/set" also matches "/settings".
        return new Uri(nav.Uri).AbsolutePath.StartsWith(href, cmpType);
    }
}
