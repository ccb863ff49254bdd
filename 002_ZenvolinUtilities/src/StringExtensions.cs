using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.RegularExpressions;

namespace Zenvolin.Utilities;

/// <summary>
/// Extension methods for strings and for joining values into strings.
/// </summary>
public static class StringExtensions
{
    public static bool IsNullOrEmpty([NotNullWhen(false)] this string? s) => string.IsNullOrEmpty(s);

    public static bool IsNullOrWhiteSpace([NotNullWhen(false)] this string? s) => string.IsNullOrWhiteSpace(s);

    public static string? NullIfWhitespace(this string? s) => string.IsNullOrWhiteSpace(s) ? null : s;

    public static string Join<T>(this IEnumerable<T> values, string separator) => string.Join(separator, values);

    /// <summary>
    /// Joins the values that are neither null nor empty.
    /// </summary>
    public static string JoinNotEmpty(this string separator, params ReadOnlySpan<string?> values)
    {
        var sb = new StringBuilder();
        foreach (var value in values)
        {
            if (string.IsNullOrEmpty(value))
                continue;
            if (sb.Length > 0)
                sb.Append(separator);
            sb.Append(value);
        }
        return sb.ToString();
    }

    /// <inheritdoc cref="JoinNotEmpty(string, ReadOnlySpan{string?})"/>
    public static string JoinNotEmpty(this ReadOnlySpan<string> values, string separator) => separator.JoinNotEmpty(values!);

    /// <summary>
    /// Joins as in a sentence: <c>A, B and C</c>.
    /// </summary>
    public static string JoinEnumeration(this IEnumerable<string> values, string separator = ", ", string last = " and ")
        => values.ToList() switch
        {
            [] => "",
            [var single] => single,
            var list => string.Join(separator, list[..^1]) + last + list[^1],
        };

    public static string Quote(this string? s) => $"\"{s}\"";

    /// <summary>
    /// Cuts the text to at most <paramref name="max"/> characters, the suffix included.
    /// </summary>
    public static string Limit(this string s, int max, string suffix = "...")
        => s.Length <= max ? s : s[..Math.Max(0, max - suffix.Length)] + suffix;

    /// <summary>
    /// Replaces every character that a file name cannot hold with '_'.
    /// </summary>
    public static string SanitizeFileName(this string s)
    {
        var invalid = Path.GetInvalidFileNameChars().Concat(['<', '>', ':', '"', '/', '\\', '|', '?', '*']).ToHashSet();
        return string.Concat(s.Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c));
    }

    public static string RemovePrefix(this string s, string prefix)
        => s.StartsWith(prefix, StringComparison.Ordinal) ? s[prefix.Length..] : s;

    /// <summary>
    /// Replaces each run of whitespace with <paramref name="replacement"/>.
    /// </summary>
    public static string ReplaceWhitespace(this string s, string replacement) => Regex.Replace(s, @"\s+", replacement);

    /// <summary>
    /// Matches the whole text against a pattern where <c>*</c> is zero or more characters,
    /// <c>?</c> is exactly one, and everything else is matched exactly as-is.
    /// </summary>
    public static bool Like(this string text, string pattern)
    {
        var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        return Regex.IsMatch(text, regex, RegexOptions.Singleline);
    }

    /// <summary>
    /// Splits <c>fieldName</c> or <c>FieldName2D</c> into its words: <c>field, Name</c>; <c>Field, Name, 2D</c>.
    /// </summary>
    public static IEnumerable<string> SplitPascalCase(this string s)
        => Regex.Matches(s, @"[A-Z]?[a-z]+|[A-Z]+(?![a-z])|\d+[A-Za-z]*").Select(x => x.Value);

    public static string Capitalize(this string s)
        => s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];

    public static string[] SplitLines(this string s, StringSplitOptions options = StringSplitOptions.None)
        => s.Split(["\r\n", "\n", "\r"], options);

    /// <summary>
    /// Returns the name, or the first of <c>name (2)</c>, <c>name (3)</c>... that is not taken yet.
    /// </summary>
    public static string DeduplicateName(this string name, IEnumerable<string> existing)
    {
        var taken = existing.ToHashSet();
        var result = name;
        for (var i = 2; taken.Contains(result); i++)
            result = $"{name} ({i})";
        return result;
    }
}
