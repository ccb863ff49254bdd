using System;
using Microsoft.Extensions.DependencyInjection;

namespace Zenvolin.DependencyInjection.Extensions.Attributes;

/// <summary>
/// A configurable class attribute.
/// AllowMultiple=true to allow applying attributes such as <see cref="ScopedAttribute"/> multiple times, to configure registration of a single class to multiple services.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
public class ServiceAttribute : Attribute
{
	/// <summary>
	/// The lifetime is fixed by each subclass constructor and cannot change after construction.
	/// </summary>
	public ServiceAttribute(ServiceLifetime lifetime)
	{
		this.Lifetime = lifetime;
	}

	public ServiceLifetime Lifetime { get; }

	/// <summary>
	/// Registers the current service for the given service type or interface.
	/// </summary>
	public Type? ServiceType { get; set; }

	/// <summary>
	/// Registers the current service as its implemented interfaces.
	/// </summary>
	public bool AsInterfaces
	{
		get;
		set;
	}

	/// <summary>
	/// Registers the current service as its base class.
	/// </summary>
	public bool AsBase
	{
		get;
		set;
	}

	/// <summary>
	/// Replaces all services of the current service type with this implementation.
	/// </summary>
	public bool Replace
	{
		get => replace;
		set
		{
			// Replace, Optional and Enumerable exclude one another; each setter throws if either
			// of the other two is already true, so the first one set wins.
			if (this.Optional && value)
				throw new ArgumentException($"Service cannot be set to replace while optional.");
			if (this.Enumerable && value)
				throw new ArgumentException($"Service cannot be set to replace while added as enumerable.");

			this.replace = value;
		}
	}

	/// <summary>
	/// Adds the service only if it has not been registered before.
	/// </summary>
	public bool Optional
	{
		get => optional;
		set
		{
			// Order matters in an attribute initializer: Optional = true, Replace = true throws at
			// the second property.
			if (this.Replace && value)
				throw new ArgumentException($"Service cannot be optional while set to replace.");
			if (this.Enumerable && value)
				throw new ArgumentException($"Service cannot be optional while added as enumerable.");

			this.optional = value;
		}
	}

	/// <summary>
	/// Adds the service as one of several implementations of an enumerable service.
	/// </summary>
	public bool Enumerable
	{
		// Setting any of the three to false never throws, so a flag can always be cleared.
		get => this.enumerable; set
		{
			if (this.Optional && value)
				throw new ArgumentException($"Service cannot be added as enumerable while optional.");
			if (this.Replace && value)
				throw new ArgumentException($"Service cannot be added as enumerable while set to replace.");

			this.enumerable = value;
		}
	}

	private bool optional;
	private bool replace;
	private bool enumerable;
}
