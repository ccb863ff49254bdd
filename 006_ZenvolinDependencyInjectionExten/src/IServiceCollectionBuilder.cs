using Microsoft.Extensions.DependencyInjection;

namespace Zenvolin.DependencyInjection.Extensions;

/// <summary>
/// Implemented by types that add their own registrations to a service collection.
/// </summary>
public interface IServiceCollectionBuilder
{
	/// <summary>
	/// Configures a <see cref="IServiceCollection"/> implementation for dependency injection.
	/// </summary>
	/// <param name="services"></param>
	void ConfigureServices(IServiceCollection services);
}
