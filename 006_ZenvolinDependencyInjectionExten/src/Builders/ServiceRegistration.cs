namespace Zenvolin.DependencyInjection.Extensions.Builders;

/// <summary>
/// One registration: <paramref name="ServiceType"/> is served by <paramref name="ImplementationType"/>.
/// </summary>
public readonly record struct ServiceRegistration(Type ServiceType, Type ImplementationType);
