using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Zenvolin.DependencyInjection.Extensions.Builders;

/// <summary>
/// Provides extension methods for types implementing the <see cref="IServiceBuilder"/> interface.
/// </summary>
public static class ServiceBuilderExtensions
{
    /// <summary>
    /// Attempts to add all services registered in the <see cref="IServiceBuilder"/> to the given
    /// <see cref="IServiceCollection"/> using the <see cref="ServiceLifetime.Transient"/> lifetime.
    /// </summary>
    public static void AddAsTransient(this IServiceBuilder builder, IServiceCollection services) => builder.AddWithScope(ServiceLifetime.Transient, services);

    /// <summary>
    /// Attempts to add all services registered in the <see cref="IServiceBuilder"/> to the given
    /// <see cref="IServiceCollection"/> using the <see cref="ServiceLifetime.Scoped"/> lifetime.
    /// </summary>
    public static void AddAsScoped(this IServiceBuilder builder, IServiceCollection services) => builder.AddWithScope(ServiceLifetime.Scoped, services);

    /// <summary>
    /// Attempts to add all services registered in the <see cref="IServiceBuilder"/> to the given
    /// <see cref="IServiceCollection"/> using the <see cref="ServiceLifetime.Singleton"/> lifetime.
    /// </summary>
    public static void AddAsSingleton(this IServiceBuilder builder, IServiceCollection services) => builder.AddWithScope(ServiceLifetime.Singleton, services);
}
