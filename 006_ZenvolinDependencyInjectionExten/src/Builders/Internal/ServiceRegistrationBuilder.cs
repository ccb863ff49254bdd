/*
 * Maps each located implementation type to a set of service types, which As grows and NotAs
 * shrinks through a per-type selector. GetRegistrations flattens the map into pairs, falling back
 * to the implementation itself when its set is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Zenvolin.DependencyInjection.Extensions.Builders.Internal;

internal class ServiceRegistrationBuilder : IServiceRegistrationBuilder
{
    private readonly Dictionary<Type, HashSet<Type>> _services;

    public ServiceRegistrationBuilder(IEnumerable<Type> services)
    {
        // ToDictionary throws if the input holds the same type twice.
        _services = services.ToDictionary(x => x, _ => new HashSet<Type>());
    }

    public IServiceRegistrationBuilder As(Func<Type, IEnumerable<Type>> serviceTypeSelector)
    {
        foreach (var t in _services.Keys)
        {
            // Get the services for the given key
            var services = serviceTypeSelector(t);
            // Update the service list
            _services[t].UnionWith(services);
        }
        return this;
    }

    public IServiceRegistrationBuilder NotAs(Func<Type, IEnumerable<Type>> serviceTypeSelector)
    {
        foreach (var t in _services.Keys)
        {
            // Get the services for the given key
            var services = serviceTypeSelector(t);
            // Update the service list
            _services[t].ExceptWith(services);
        }
        return this;
    }

    public IEnumerable<ServiceRegistration> GetRegistrations()
    {
        // Example: Foo with an empty set yields (Foo, Foo); Foo with IFoo and IBar yields (IFoo,
        // Foo) and (IBar, Foo). The result is lazy, so later As or NotAs calls show up until it is
        // enumerated.
        return _services.SelectMany(kv => kv.Value
            .DefaultIfEmpty(kv.Key)
            .Select(x => new ServiceRegistration(x, kv.Key)));
    }

    public void AddWithScope(ServiceLifetime lifetime, IServiceCollection services)
    {
        this
            .ToServiceBuilder()
            .AddWithScope(lifetime, services);
    }
}
