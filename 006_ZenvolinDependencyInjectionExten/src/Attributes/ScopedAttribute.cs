/*
 * Attribute that fixes ServiceLifetime.Scoped on the ServiceAttribute base; a class may carry it
 * several times.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Zenvolin.DependencyInjection.Extensions.Attributes;

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
public sealed class ScopedAttribute : ServiceAttribute
{
	public ScopedAttribute()
		: base(ServiceLifetime.Scoped)
	{ }
}
