/*
 * Reads values from a component's additional-attributes dictionary and merges caller-supplied CSS
 * classes or inline styles with the "class" or "style" value the dictionary already holds. Class
 * joins with a space, Style with a semicolon, and both return an empty string instead of null.
 */
using System.Globalization;
using System.Linq.Expressions;
using Zenvolin.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.AspNetCore.Components.Web;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

public static partial class AdditionalAttributesExtensions
{
    public static string Class(this IReadOnlyDictionary<string, object>? attrs, params ReadOnlySpan<string> extraClasses)
        => Join(extraClasses, attrs.Attribute<string?>("class"), " ") ?? "";

    public static string Style(this IReadOnlyDictionary<string, object>? attrs, params ReadOnlySpan<string> extraStyles)
        => Join(extraStyles, attrs.Attribute<string?>("style"), ";") ?? "";

    public static object? Attribute(this IReadOnlyDictionary<string, object>? attrs, string name)
    {
        if (attrs is null) return null;

        return attrs.GetValueOrDefault(name);
    }

    public static T? Attribute<T>(this IReadOnlyDictionary<string, object>? attrs, string name, T? defaultValue = default)
        where T : struct
        => attrs.Attribute<T?>(name, defaultValue);

    public static T Attribute<T>(this IReadOnlyDictionary<string, object>? attrs, string name, T defaultValue = default!)
    {
        var obj = attrs?.GetValueOrDefault(name);

        if (obj is T t) return t;
        if (obj is null) return defaultValue;
        // Values that are not already of type T are converted with Blazor's BindConverter using
        // the invariant culture, so a string "5" read as int yields 5; a failed conversion returns
        // defaultValue instead of throwing.
        return BindConverter.TryConvertTo<T>(obj, CultureInfo.InvariantCulture, out var result) 
            ? result : defaultValue;
    }

    private static string? Join(ReadOnlySpan<string> left, string? right, string separator)
    {
        // Extras are placed before the dictionary value, so extras ["btn"] with class "big" are
        // joined in the order btn, big; with no extras the dictionary value is returned as is,
        // possibly null.
        if (left is []) return right;
        if (right is null) return left.JoinNotEmpty(separator);

        return StringExtensions.JoinNotEmpty(separator, [..left, right]);
    }
}
