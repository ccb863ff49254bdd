using Microsoft.Extensions.DependencyInjection.Extensions;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.Utilities.Reflection;
using System.Reflection;

namespace Zenvolin.DependencyInjection.Extensions.Internal;

/// <summary>
/// Builds the service collection by registering all types decorated with the
/// <see cref="ServiceAttribute"/> attribute. 
/// </summary>
internal class AnnotatedServicesBuilder : IServiceCollectionBuilder
{
    /// <inheritdoc/>
    public void ConfigureServices(IServiceCollection services)
    {
        foreach (var type in TypeScanner.GetAll()
            .Where(x => x.IsDefined(typeof(ServiceAttribute), inherit: true))
            .ToList())
        {
            var attributes = type
                .GetCustomAttributes<ServiceAttribute>(inherit: true);

            // Precedence runs Replace, then Optional, then Enumerable, then a plain Add; only the
            // first flag that is set applies.
            foreach (var (descriptor, attr) in GetServiceDescriptors(attributes, type))
            {
                if (attr?.Replace == true)
                {
                    services.Replace(descriptor);
                }
                else if (attr?.Optional == true)
                {
                    services.TryAdd(descriptor);
                }
                else if (attr?.Enumerable == true)
                {
                    // TryAddEnumerable refuses a class registered as itself, which has no other
                    // implementation to tell apart from, so it is added when not there yet.
                    if (descriptor.ServiceType == descriptor.ImplementationType)
                        services.TryAdd(descriptor);
                    else
                        services.TryAddEnumerable(descriptor);
                }
                else
                {
                    services.Add(descriptor);
                }
            }
        }
    }

    /// <summary>
    /// Generates service descriptors by creating an object of each the <see cref="Type"/>
    /// combos found in <paramref name="attrs"/> for <paramref name="type"/>.
    /// </summary>
    /// <param name="attrs">The enumerable of <see cref="ServiceAttribute"/>s.</param>
    /// <param name="type">The type that has the <see cref="ServiceAttribute"/>.</param>
    /// <returns>The enumerable of <see cref="ServiceDescriptor"/>s.</returns>
    private static IEnumerable<(ServiceDescriptor, ServiceAttribute?)> GetServiceDescriptors(IEnumerable<ServiceAttribute> attrs, Type type)
    {
        // The set removes duplicate pairs, so the same service type from one attribute is only
        // added once.
        HashSet<(Type, ServiceAttribute?)> services = [];

        foreach (var attr in attrs)
        {
            // Add self if no other service type is requested
            if (attr is { ServiceType: null, AsInterfaces: false, AsBase: false })
            {
                services.Add((type, attr));
                continue;
            }

            // Add self of type
            if (attr.ServiceType is not null)
                services.Add((attr.ServiceType, attr));

            // Add base class
            if (attr.AsBase)
                services.Add((type.BaseType ?? throw new Exception($"Type '{type}' has no base class"), attr));

            // Add interfaces
            if (attr.AsInterfaces)
            {
                var interfaces = type.GetInterfaces();

                // Interfaces inherited by another implemented interface are dropped, so a class
                // implementing IList<T> is registered for IList<T> but not for ICollection<T> or
                // IEnumerable<T>.
                interfaces = [.. interfaces.Except(interfaces.SelectMany(i => i.GetInterfaces()))];

                services.UnionWith(interfaces.Select(x => (x, attr)));
            }
        }

        // Every descriptor maps to the decorated class as its implementation, with the lifetime of
        // the attribute that produced it.
        return services.Select(x => (new ServiceDescriptor(x.Item1, type, x.Item2!.Lifetime), x.Item2));
    }
}
