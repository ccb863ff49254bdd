/*
 * Turns a sequence of service and implementation pairs into ServiceDescriptor entries on an
 * IServiceCollection, all with the one lifetime given at call time.
 */
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace Zenvolin.DependencyInjection.Extensions.Builders.Internal;

internal class ServiceBuilder : IServiceBuilder
{
    private readonly IEnumerable<ServiceRegistration> _registrations;

    public ServiceBuilder(IEnumerable<ServiceRegistration> registrations)
    {
        _registrations = registrations;
    }

    /// <summary>
    /// The stored sequence is only enumerated here, and each pair is added with Add, so repeats
    /// become extra descriptors.
    /// </summary>
    public void AddWithScope(ServiceLifetime lifetime, IServiceCollection services)
    {
        // Add our services
        foreach (var (service, implementation) in _registrations)
            services.Add(new ServiceDescriptor(service, implementation, lifetime));
    }
}
