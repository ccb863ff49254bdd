using System.Reflection;

namespace Zenvolin.Utilities;

public static class PropertyInfoExtensions
{
    /// <summary>
    /// Keeps the properties that carry <typeparamref name="TAttribute"/>, each with its attribute.
    /// </summary>
    public static IEnumerable<(PropertyInfo, TAttribute)> WithAttribute<TAttribute>(this IEnumerable<PropertyInfo> properties)
        where TAttribute : Attribute
        => properties
            .Select(x => (x, x.GetCustomAttribute<TAttribute>()!))
            .Where(x => x.Item2 is not null);
}
