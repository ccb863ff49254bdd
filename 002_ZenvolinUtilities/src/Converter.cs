using System.ComponentModel;
using System.Globalization;

namespace Zenvolin.Utilities;

/// <summary>
/// Converts values to and from their invariant string form.
/// </summary>
public static class Converter
{
    public static string? ToString<T>(T value, CultureInfo? culture = null) => value switch
    {
        null => null,
        IFormattable formattable => formattable.ToString(null, culture ?? CultureInfo.InvariantCulture),
        _ => value.ToString(),
    };

    /// <summary>
    /// Parses the text as <typeparamref name="T"/>; null gives default, also for nullable types.
    /// </summary>
    public static T FromString<T>(string? s, CultureInfo? culture = null)
    {
        if (s is null)
            return default!;
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        return (T)TypeDescriptor.GetConverter(type).ConvertFromString(null, culture ?? CultureInfo.InvariantCulture, s)!;
    }
}
