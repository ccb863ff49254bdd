using System;
using System.Collections.Generic;

namespace Zenvolin.DependencyInjection.Extensions.Builders;

/// <summary>
/// An interface for registering found implementations as services.
/// </summary>
public interface IServiceRegistrationBuilder : IServiceBuilder
{
    /// <summary>
    /// Registers the current service as the specified type.
    /// </summary>
    /// <param name="serviceTypeSelector"></param>
    /// <returns></returns>
    IServiceRegistrationBuilder As(Func<Type, IEnumerable<Type>> serviceTypeSelector);

    /// <summary>
    /// Removes the registration as the specified type.
    /// </summary>
    /// <param name="serviceTypeSelector"></param>
    /// <returns></returns>
    IServiceRegistrationBuilder NotAs(Func<Type, IEnumerable<Type>> serviceTypeSelector);

    /// <summary>
    /// Returns an enumeration of the current registration pairs.
    /// </summary>
    /// <returns></returns>
    IEnumerable<ServiceRegistration> GetRegistrations();
}
