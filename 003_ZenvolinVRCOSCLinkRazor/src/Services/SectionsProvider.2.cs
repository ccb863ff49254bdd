/*
 * Renders the component type named in the current options snapshot, or renders nothing when none
 * is configured.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Options;
using Zenvolin.DependencyInjection.Extensions.Attributes;
namespace Zenvolin.VRC.OSCLink.Razor.Services;

[Transient]
public class SectionsProvider(IOptionsSnapshot<SectionsProviderOptions> options)
{
	public RenderFragment Draw() => builder =>
	{
		if (options.Value.ComponentType == null) return;
		builder.OpenComponent(0, options.Value.ComponentType);
		builder.CloseComponent();
	};
}
