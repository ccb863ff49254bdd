using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.DependencyInjection.Extensions.Builders;
using Zenvolin.DependencyInjection.Extensions.Builders.Internal;
using Zenvolin.Utilities;
using Zenvolin.Utilities.Reflection;
using System.Reflection;

namespace Zenvolin.DependencyInjection.Extensions
{
    /// <summary>
    /// Provides different extension methods to <see cref="IServiceCollection"/>.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Creates an <see cref="IServiceLocator"/> from an <see cref="IEnumerable{Type}"/>.
        /// </summary>
        /// <param name="types">The types to create an <see cref="IServiceLocator"/> from.</param>
        /// <returns>An <see cref="IServiceLocator"/> containing all the <paramref name="types"/>.</returns>
        public static IServiceLocator FindServices(this IEnumerable<Type> types) => new ServiceLocator(types.AsQueryable());

        /// <summary>
        /// Finds all non-abstract <see cref="IServiceCollectionBuilder"/> classes and invokes the
        /// <see cref="IServiceCollectionBuilder.ConfigureServices(IServiceCollection)"/> method of each.
        /// </summary>
        /// <param name="services">The <see cref="IServiceCollection"/> to pass to the builders.</param>
        /// <returns>The <paramref name="services"/>.</returns>
        public static IServiceCollection RunServiceBuilders(this IServiceCollection services)
        {
            // The scan is materialised before any builder runs so that builders registering
            // services cannot disturb the enumeration. Each builder needs a public parameterless
            // constructor for Activator.
            foreach (var builder in TypeScanner.GetAll()
                                               .Where(t => !t.IsAbstract)
                                               .Where(t => t.IsAssignableTo(typeof(IServiceCollectionBuilder)))
                                               .ToList())
            {
                ((IServiceCollectionBuilder)Activator.CreateInstance(builder)!).ConfigureServices(services);
            }
            return services;
        }

        /// <summary>
        /// Adds factory-produced services for all <see cref="IServiceFactory{T}"/>
        /// implementations found in the given <typeparamref name="TFactory"/> type, registering
        /// both the factory and its product with the specified lifetimes.
        /// </summary>
        /// <typeparam name="TFactory">The factory type containing one or more <see cref="IServiceFactory{T}"/> implementations.</typeparam>
        /// <param name="services">The <see cref="IServiceCollection"/> to add the services to.</param>
        /// <param name="lifetime">The <see cref="ServiceLifetime"/> to use for services produced by the factory.</param>
        /// <param name="factoryLifetime">The <see cref="ServiceLifetime"/> to use for the factory itself. Defaults to <see cref="ServiceLifetime.Transient"/>.</param>
        /// <returns>The same <see cref="IServiceCollection"/> for chaining.</returns>
        public static IServiceCollection AddFactory<TFactory>(this IServiceCollection services, ServiceLifetime lifetime, ServiceLifetime factoryLifetime = ServiceLifetime.Transient) where TFactory : class, IServiceFactory<object>
        {
            // One pass per closed IServiceFactory<> interface the factory implements, so a class
            // producing two service types registers both.
            foreach (var factoryType in typeof(TFactory).GetImplementations(typeof(IServiceFactory<>)))
            {
                var serviceType = factoryType.GetGenericArguments()[0];

                // The factory is registered under each of its factory interfaces, so with a
                // singleton factory lifetime each interface gets its own instance.
                services.Add(new ServiceDescriptor(factoryType, typeof(TFactory), factoryLifetime));
                // The produced service resolves the factory through that interface on every
                // request, so the factory lifetime and the product lifetime apply independently.
                // Create is called through that interface too, as a factory of several services
                // has one Create for each.
                var create = factoryType.GetMethod(nameof(IServiceFactory<object>.Create))!;
                services.Add(new ServiceDescriptor(serviceType, sp => create.Invoke(sp.GetRequiredService(factoryType), BindingFlags.DoNotWrapExceptions, null, null, null)!, lifetime));
            }
            return services;
        }

        /// <summary>
        /// Adds a factory-produced service, registering both the factory and its product
        /// with the specified lifetimes.
        /// </summary>
        /// <typeparam name="TService">The service type produced by the factory.</typeparam>
        /// <typeparam name="TFactory">The factory implementation type.</typeparam>
        /// <param name="services">The <see cref="IServiceCollection"/> to add the services to.</param>
        /// <param name="lifetime">The <see cref="ServiceLifetime"/> to use for services produced by the factory.</param>
        /// <param name="factoryLifetime">The <see cref="ServiceLifetime"/> to use for the factory itself. Defaults to <see cref="ServiceLifetime.Transient"/>.</param>
        /// <returns>The same <see cref="IServiceCollection"/> for chaining.</returns>
        public static IServiceCollection AddFactory<TService, TFactory>(this IServiceCollection services, ServiceLifetime lifetime, ServiceLifetime factoryLifetime = ServiceLifetime.Transient) where TFactory : class, IServiceFactory<TService>
        {
            // Registering under IServiceFactory<TService> lets callers resolve the factory
            // directly as well as its product.
            services.Add(new ServiceDescriptor(typeof(IServiceFactory<TService>), typeof(TFactory), factoryLifetime));
            // Create runs each time the product lifetime asks for a new instance, for example once
            // per scope when it is scoped.
            services.Add(new ServiceDescriptor(typeof(TService), sp => sp.GetRequiredService<IServiceFactory<TService>>().Create(), lifetime));
            return services;
        }
    }
}
