using System.Reflection;

namespace Zenvolin.Utilities.Reflection;

public static class TypeExtensions
{
    /// <summary>
    /// The assembly's types; of an assembly that cannot load them all, those that did load.
    /// </summary>
    public static IEnumerable<Type> GetTypesSafe(this Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.WhereNotNull();
        }
    }

    /// <summary>
    /// The readable, non-indexed properties that match <paramref name="flags"/>.
    /// </summary>
    public static IEnumerable<PropertyInfo> GetDataMembers(this Type type, BindingFlags flags)
        => type.GetProperties(flags).Where(x => x.CanRead && x.GetIndexParameters().Length == 0);

    /// <summary>
    /// The closed forms of the open generic interface or class that the type implements or inherits.
    /// </summary>
    public static IEnumerable<Type> GetImplementations(this Type type, Type openGeneric)
    {
        IEnumerable<Type> candidates = type.GetInterfaces();
        for (var t = type; t is not null; t = t.BaseType)
            candidates = candidates.Append(t);
        return candidates.Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == openGeneric).Distinct();
    }
}
