using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.DependencyInjection.Extensions.Builders.Internal;
using Zenvolin.Utilities;

namespace Zenvolin.DependencyInjection.Extensions.Builders;

/// <summary>
/// Each As call adds to the service types already gathered for each implementation, so the calls
/// add up rather than replace.
/// </summary>
public static class ServiceRegistrationBuilderExtensions
{
    /// <summary>
    /// Registers the current type as itself.
    /// </summary>
    /// <param name="builder"></param>
    /// <returns></returns>
    public static IServiceRegistrationBuilder AsSelf(this IServiceRegistrationBuilder builder)
    {
        // Yield here comes from Zenvolin.Utilities; it turns the type into a one-item sequence.
        return builder.As(t => t.Yield());
    }

    /// <summary>
    /// Registers the current type as base type of its implementation.
    /// </summary>
    /// <param name="builder"></param>
    /// <returns></returns>
    public static IServiceRegistrationBuilder AsBaseType(this IServiceRegistrationBuilder builder)
    {
        // A type with no base type adds nothing here; the registration then falls back to the type
        // itself.
        return builder.As(t => t.BaseType?.Yield() ?? Enumerable.Empty<Type>());
    }

    /// <summary>
    /// Registers the current service as all types specified.
    /// </summary>
    /// <param name="builder"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static IServiceRegistrationBuilder AsType<T>(this IServiceRegistrationBuilder builder)
    {
        return builder.AsType(typeof(T));
    }

    /// <summary>
    /// Registers the current service as all types specified.
    /// </summary>
    /// <param name="builder"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public static IServiceRegistrationBuilder AsType(this IServiceRegistrationBuilder builder, Type type)
    {
        return builder.AsTypes(type);
    }

    /// <summary>
    /// Registers the current service as all types specified.
    /// </summary>
    /// <param name="builder"></param>
    /// <param name="types"></param>
    /// <returns></returns>
    public static IServiceRegistrationBuilder AsTypes(this IServiceRegistrationBuilder builder, params Type[] types)
    {
        // The same array goes to every implementation, with no check that each one is assignable
        // to these types.
        return builder.As(t => types);
    }

    /// <summary>
    /// Register current type as all implemented interfaces.
    /// </summary>
    /// <param name="builder"></param>
    /// <returns></returns>
    public static IServiceRegistrationBuilder AsInterfaces(this IServiceRegistrationBuilder builder)
    {
        // GetInterfaces returns inherited interfaces as well, so a class is registered under every
        // interface of its hierarchy.
        return builder.As(t => t.GetInterfaces());
    }

    /// <summary>
    /// Register the current type as its base type and all implemented interfaces.
    /// </summary>
    /// <param name="builder"></param>
    /// <returns></returns>
    public static IServiceRegistrationBuilder AsImplementations(this IServiceRegistrationBuilder builder)
    {
        // AsBaseType runs first, so the base type and the interfaces both end up in each type's
        // set.
        return AsInterfaces(AsBaseType(builder));
    }

    /// <summary>
    /// Registers each type under every closed form of the open generic that it implements or
    /// inherits, e.g. Foo : IHandler&lt;A&gt;, IHandler&lt;B&gt; gives two service types.
    /// </summary>
    public static IServiceRegistrationBuilder AsGenericImplementation(this IServiceRegistrationBuilder builder, Type type)
    {
        // A closed type such as IHandler<int> is rejected, since its definition would never equal
        // itself.
        if (!type.ContainsGenericParameters)
            throw new ArgumentException("Type must be an open generic type", nameof(type));

        return builder.As(t =>
        {
            var impls = t.GetAllImplementations()
                .Where(x => x.IsGenericType)
                .Where(x => x.GetGenericTypeDefinition() == type)
                .ToArray();

            // A single type that does not match makes the whole As call fail; sets already updated
            // for earlier keys stay as they are.
            if (!impls.Any())
                throw new ArgumentException($"Not all types derive from the open generic type {type}.");
            return impls;
        });
    }

    /// <summary>
    /// Converts the current registration builder to a service builder.
    /// </summary>
    /// <param name="builder"></param>
    /// <returns></returns>
    public static IServiceBuilder ToServiceBuilder(this IServiceRegistrationBuilder builder)
    {
        return new ServiceBuilder(builder.GetRegistrations());
    }

    /// <summary>
    /// A recursion implementation of finding all types of a given type.
    /// </summary>
    /// <param name="t"></param>
    /// <param name="excluded"></param>
    /// <returns></returns>
    private static IEnumerable<System.Type> GetAllImplementations(this System.Type t, ICollection<System.Type>? excluded = null)
    {
        // Pass excluded only when one set should cover a whole walk; a caller that passes its own
        // set skips types already visited.
        excluded ??= new HashSet<Type>();

        // Avoid infinite recursions by explicitly skipping an already processed type.
        if (excluded.Contains(t))
            yield break;
        // Return the type itself
        yield return t;
        // Mark self as visited
        excluded.Add(t);
        // Return all interfaces recursively
        foreach (var x in t.GetInterfaces().SelectMany(x => x.GetAllImplementations(excluded)))
            yield return x;
        // Return all base types recursively
        if (t.BaseType != null)
            foreach (var x in t.BaseType.GetAllImplementations(excluded))
                yield return x;
    }
}
