using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics.CodeAnalysis;

namespace Zenvolin.DependencyInjection.Extensions
{
    /// <summary>
    /// Provides different extension methods to <see cref="IServiceProvider"/>.
    /// </summary>
    public static class ServiceProviderExtensions
    {
        /// <summary>
        /// Wrapper for <see cref="ServiceProviderServiceExtensions.GetService{T}(IServiceProvider)"/>.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        /// <returns>The service type. If it does not exist, a null object is returned instead.</returns>
        public static T? Get<T>(this IServiceProvider sp) => sp.GetService<T>();

        /// <summary>
        /// Wrapper for <see cref="ServiceProviderServiceExtensions.GetRequiredService{T}(IServiceProvider)"/>.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        /// <returns>The service type.</returns>
        /// <exception cref="InvalidOperationException">There is no service of type <typeparamref name="T"/>.</exception>
        public static T Required<T>(this IServiceProvider sp) => sp.GetRequiredService<T>();

        /// <summary>
        /// Writes <see cref="ServiceProviderServiceExtensions.GetRequiredService{T}(IServiceProvider)"/> to <paramref name="field"/> if <paramref name="field"/> is null.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        /// <param name="field">The field to write to and return.</param>
        /// <returns>The <paramref name="field"/>.</returns>
        /// <exception cref="InvalidOperationException">There is no service of type <typeparamref name="T"/>.</exception>
        public static T GetRequiredService<T>(this IServiceProvider sp, [NotNull] ref T field) => field ??= sp.GetRequiredService<T>();

        /// <summary>
        /// Writes <see cref="ServiceProviderServiceExtensions.GetService{T}(IServiceProvider)"/>to <paramref name="field"/> if <paramref name="field"/> is null.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        /// <param name="field">The field to write to and return.</param>
        /// <returns>The <paramref name="field"/>.</returns>
        public static T? GetService<T>(this IServiceProvider sp, ref T? field) => field ??= sp.GetService<T>();

        /// <summary>
        /// Wrapper for <see cref="ActivatorUtilities.CreateInstance{T}(IServiceProvider, object?[])"/>.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        /// <returns>An object of type <typeparamref name="T"/> with dependency injection applied.</returns>
        public static T Create<T>(this IServiceProvider sp) => ActivatorUtilities.CreateInstance<T>(sp);

        /// <summary>
        /// Wrapper for <see cref="ActivatorUtilities.GetServiceOrCreateInstance{T}(IServiceProvider)"/>.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        /// <returns>The service type. If it does not exist, an object of type <typeparamref name="T"/> is created with
        /// <see cref="ActivatorUtilities.CreateInstance{T}(IServiceProvider, object?[])"/></returns>
        /// <exception cref="InvalidOperationException">Type '{typeToCreate}' has no constructors defined.</exception>
        /// <exception cref="InvalidOperationException">A suitable constructor for type '{typeToCreate}' could not be
        /// located. Ensure the type is concrete and
        /// services are registered for all parameters of a public constructor.</exception>
        public static T GetServiceOrCreateInstance<T>(this IServiceProvider sp) => ActivatorUtilities.GetServiceOrCreateInstance<T>(sp);
    }
}
