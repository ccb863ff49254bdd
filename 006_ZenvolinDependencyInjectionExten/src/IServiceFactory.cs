namespace Zenvolin.DependencyInjection.Extensions;

/// <summary>
/// An interface for creating instances of injectable services.
/// </summary>
/// <typeparam name="TService"></typeparam>
public interface IServiceFactory<out TService>
{
	/// <summary>
	/// Creates an instance of the service.
	/// </summary>
	/// <returns></returns>
	TService Create();
}
