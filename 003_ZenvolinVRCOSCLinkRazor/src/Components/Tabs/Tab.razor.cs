using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Zenvolin.VRC.OSCLink.Razor.Extensions;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Tabs;

/// <summary>
///   A Tab component, which is displayed as the tab component cracked open,
///   like this: |     *     |
/// </summary>
public class Tab : ComponentBase, IDisposable
{
	/// <summary>
	///   Tab identifier.
	/// </summary>
	[Parameter, EditorRequired]
	public string Name { get; set; } = "";
	/// <summary>
	///   Whether to render this tab, really only used for <see cref="TabManager"/>.
	/// </summary>
	public bool Visible { get; set; }
	/// <summary>
	///   Child tab component content.
	/// </summary>
	[Parameter, EditorRequired]
	public RenderFragment ChildContent { get; set; } = null!;
	/// <summary>
	///   Tab header button content.
	/// </summary>
	[Parameter]
	public RenderFragment<Tab>? HeaderTemplate { get; set; }
	/// <summary>
	///   Tab manager cascading value component. Sets itself to null if a value is not provided.
	/// </summary>
	[CascadingParameter]
	public TabManager? TabManager { get; set; }

	/// <inheritdoc />
	protected override void OnInitialized()
	{
		// Inform the tab manager that a new tab exists.
		TabManager?.Add(this);
	}

	/// <inheritdoc />
	public void Dispose()
	{
		// Inform the tab manager that a tab is being removed.
		TabManager?.Remove(this);
	}

	/// <summary>
	/// Visible is not a parameter; the TabManager sets it while rendering its header, just before
	/// this content renders.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		if (Visible)
		{
			__builder.AddContent(0, ChildContent);
		}
	}
}
