using Microsoft.Extensions.DependencyInjection;

namespace Zenvolin.DependencyInjection.Extensions.Builders;
/// <summary>
/// Implemented by the locator and the registration builder, so either can add its registrations
/// straight to a collection.
/// </summary>
public interface IServiceBuilder
{
    /// <summary>
    /// Adds all the registrations to the <see cref="IServiceCollection" />.
    /// </summary>
    /// <param name="lifetime"></param>
    /// <param name="services"></param>
    void AddWithScope(ServiceLifetime lifetime, IServiceCollection services);
}
