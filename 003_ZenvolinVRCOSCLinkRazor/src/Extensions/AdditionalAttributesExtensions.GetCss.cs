/*
 * Merges caller-supplied CSS classes or styles with any "class" or "style" entry in a component's
 * attribute dictionary, placing the caller's values first.
 */
using System.Diagnostics.CodeAnalysis;
using Zenvolin.Utilities;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

public static partial class AdditionalAttributesExtensions
{
    [return: NotNullIfNotNull(nameof(extraClasses))]
    public static string? GetCssClass(this IDictionary<string, object>? attrs, string? extraClasses)
        => attrs is null ? extraClasses : Join(extraClasses, (attrs.TryGetValue("class", out var value) ? value : null)?.ToString(), " ");

    [return: NotNullIfNotNull(nameof(extraStyles))]
    public static string? GetCssStyle(this IDictionary<string, object>? attrs, string? extraStyles)
        => attrs is null ? extraStyles : Join(extraStyles, (attrs.TryGetValue("style", out var value) ? value : null)?.ToString(), "; ");

    /// <summary>
    /// A null on either side returns the other side unchanged. For example, "btn" and "x" with " "
    /// gives "btn x".
    /// </summary>
    private static string? Join(string? left, string? right, string separator) => left is null ? right : right is null ? left : left + separator + right;
}
