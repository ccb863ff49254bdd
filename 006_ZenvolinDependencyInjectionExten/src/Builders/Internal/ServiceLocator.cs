/*
 * Holds a composable query over candidate types; Filter wraps that query in place and returns the
 * same object, so filters stack in call order. The registration and add methods each take the
 * current types into a fresh ServiceRegistrationBuilder, so As or NotAs on one result does not
 * change another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Zenvolin.DependencyInjection.Extensions.Builders.Internal;

internal class ServiceLocator : IServiceLocator
{
    private IQueryable<Type> _query;

    public ServiceLocator(IQueryable<Type> query)
    {
        // Abstract types, interfaces included, are dropped before any caller filter runs.
        _query = query
            .Where(x => !x.IsAbstract);
    }

    public IServiceLocator Filter(Func<IQueryable<Type>, IQueryable<Type>> query)
    {
        // The locator itself changes, so every holder of this instance sees the narrowed query.
        _query = query(_query);
        return this;
    }

    public IEnumerable<Type> GetTypes()
    {
        return _query.AsEnumerable();
    }

    public IServiceRegistrationBuilder As(Func<Type, IEnumerable<Type>> serviceTypeSelector)
    {
        return this.ToRegistrationBuilder().As(serviceTypeSelector);
    }

    public IServiceRegistrationBuilder NotAs(Func<Type, IEnumerable<Type>> serviceTypeSelector)
    {
        return this.ToRegistrationBuilder().NotAs(serviceTypeSelector);
    }

    public IEnumerable<ServiceRegistration> GetRegistrations()
    {
        return this.ToRegistrationBuilder().GetRegistrations();
    }

    public void AddWithScope(ServiceLifetime lifetime, IServiceCollection services)
    {
        this
            .ToServiceBuilder()
            .AddWithScope(lifetime, services);
    }
}
