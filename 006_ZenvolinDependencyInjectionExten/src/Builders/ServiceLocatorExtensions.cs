using System;
using System.Linq;
using System.Reflection;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.DependencyInjection.Extensions.Builders.Internal;

namespace Zenvolin.DependencyInjection.Extensions.Builders;

/// <summary>
/// Each filter narrows the locator's query in place and returns the same locator, so filters
/// chained in a row combine as a logical AND.
/// </summary>
public static class ServiceLocatorExtensions
{
	/// <summary>
	/// Filters the types from loaded assemblies, only retaining types that derive from the given type.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="locator"></param>
	/// <returns></returns>
	public static IServiceLocator WithImplementation<T>(this IServiceLocator locator)
    {
        return locator.WithImplementation(typeof(T));
    }

	/// <summary>
	/// Filters the types from loaded assemblies, only retaining types that derive from the given type.
	/// </summary>
	/// <param name="locator"></param>
	/// <param name="t"></param>
	/// <returns></returns>
	public static IServiceLocator WithImplementation(this IServiceLocator locator, System.Type t)
    {
        // IsAssignableFrom matches the type itself, its subclasses and its interface implementers,
        // so passing an interface keeps every class that implements it.
        return locator.Filter(q => q.Where(x => t.IsAssignableFrom(x)));
    }

    /// <summary>
    /// Filters the types from loaded assemblies, only retaining types that derive from the given generic type.
    /// </summary>
    /// <param name="locator"></param>
    /// <param name="t"></param>
    /// <returns></returns>
    public static IServiceLocator WithGenericImplementation(this IServiceLocator locator, System.Type t)
    {
        // Only the direct base type is checked, so a class two levels below the generic base is
        // skipped unless it also has a matching interface; t must be the open definition, e.g.
        // typeof(IHandler<>).
        return locator.Filter(q => q.Where(x =>
            (x.BaseType != null && x.BaseType.IsGenericType && x.BaseType.GetGenericTypeDefinition() == t)
            || x.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == t)));
    }

    /// <summary>
    /// Filters the types from loaded assemblies, only retaining types that have the given attribute.
    /// </summary>
    /// <typeparam name="TAttribute"></typeparam>
    /// <param name="locator"></param>
    /// <returns></returns>
    public static IServiceLocator WithAttribute<TAttribute>(this IServiceLocator locator)
        where TAttribute : Attribute
    {
        return locator.WithAttribute(typeof(TAttribute));
    }

    /// <summary>
    /// Filters the types from loaded assemblies, only retaining types that have the given attribute.
    /// </summary>
    /// <param name="locator"></param>
    /// <param name="attributeType"></param>
    /// <returns></returns>
    public static IServiceLocator WithAttribute(this IServiceLocator locator, System.Type attributeType)
    {
        // Attribute.IsDefined looks up the inheritance chain, but the service attributes set
        // Inherited = false, so a subclass of a marked class is not matched by them.
        return locator.Filter(query => query.Where(x => Attribute.IsDefined(x, attributeType)));
    }

    /// <summary>
    /// Filters the types from loaded assemblies, only retaining types that have the given attribute.
    /// </summary>
    /// <param name="locator"></param>
    /// <param name="predicate"></param>
    /// <returns></returns>
    public static IServiceLocator WithAttribute<TAttribute>(this IServiceLocator locator, Predicate<TAttribute> predicate)
        where TAttribute : Attribute
    {
        // A class may have the attribute more than once, which AllowMultiple permits on
        // ServiceAttribute; it is kept when any of them matches.
        return locator.Filter(query => query
            .Select(x => new { x, attr = x.GetCustomAttributes<TAttribute>().FirstOrDefault(a => predicate(a)) })
            .Where(x => x.attr != null)
            .Select(x => x.x));
    }

    /// <summary>
    /// Converts the located types to a registration builder, with each type as a key.
    /// </summary>
    /// <param name="locator"></param>
    /// <returns></returns>
    public static IServiceRegistrationBuilder ToRegistrationBuilder(this IServiceLocator locator)
    {
        // Create our builder from our services
        return new ServiceRegistrationBuilder(locator.GetTypes());
    }


    /// <summary>
    /// Configures all found types
    /// </summary>
    /// <param name="locator"></param>
    /// <param name="configure"></param>
    public static void Add(this IServiceLocator locator, Action<Type> configure)
    {
        // The query runs again on each call to GetTypes, so filters added later also apply here.
        foreach (var type in locator.GetTypes())
            configure(type);
    }
}
