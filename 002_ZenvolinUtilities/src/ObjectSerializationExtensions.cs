using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Zenvolin.Utilities.Reflection;

namespace Zenvolin.Utilities;

/// <summary>
/// Extensions for serializing objects.
/// </summary>
public static class ObjectSerializationExtensions
{
    /// <summary>
    /// Converts the specified <paramref name="obj"/> into a dictionary of its properties and values.
    /// </summary>
    /// <returns>
    /// <see langword="null"/> if <paramref name="obj"/> is <see langword="null"/>, otherwise a dictionary containing all public properties and their values.
    /// </returns>
    [return: NotNullIfNotNull(nameof(obj))]
    public static IDictionary<string, object?>? ToDictionary(this object? obj)
        => obj?.GetType()
            .GetDataMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty)
            .ToDictionary(x => x.Name, x => x.GetValue(obj));
}
