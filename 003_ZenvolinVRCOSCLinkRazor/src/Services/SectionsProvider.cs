/*
 * Builds a render fragment that adds one component of the type configured in
 * SectionsProviderOptions, or nothing when no type is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Options;
using Zenvolin.DependencyInjection.Extensions.Attributes;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

/// <summary>
/// Renders the component type configured in <see cref="SectionsProviderOptions"/>.
/// </summary>
[Transient]
public class SectionsProvider
{
	private readonly IOptionsSnapshot<SectionsProviderOptions> options;

	public SectionsProvider(IOptionsSnapshot<SectionsProviderOptions> options)
	{
		this.options = options;
	}

	public RenderFragment Draw()
	{
		return builder =>
		{
			// The options are read when the fragment renders, not when Draw is called.
			if (options.Value.ComponentType == null)
				return;

			builder.OpenComponent(0, options.Value.ComponentType);
			builder.CloseComponent();
		};
	}
}
