/*
 * Holds the component type that SectionsProvider renders; null renders nothing.
 */
using System;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

public record SectionsProviderOptions
{
	public Type? ComponentType { get; set; }
}
