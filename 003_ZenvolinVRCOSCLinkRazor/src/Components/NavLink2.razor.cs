using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Zenvolin.VRC.OSCLink.Razor.Extensions;

namespace Zenvolin.VRC.OSCLink.Razor.Components;

/// <summary>
///   Provides HTML Links that properly handle their active states.
/// </summary>
public class NavLink2 : ComponentBase, IDisposable
{
	/// <summary>
	/// CSS class to use when this navigation item is active.
	/// </summary>
	[Parameter]
	public string? ActiveClass { get; set; }
	/// <summary>
	///   Additional attributes which are placed on the HTML &lt;a&gt; element.
	/// </summary>
	[Parameter(CaptureUnmatchedValues = true)]
	public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

	/// <summary>
	///   Capability to correctly calculate the CSS active class based on <see cref="Match"/>, NavigationManager.Uri and href.
	/// </summary>
	protected string? CssClass { get; set; }

	[Parameter]
	public RenderFragment? ChildContent { get; set; }

	/// <summary>
	///   Matching strategy for computing whether this <see cref="NavLink2"/> is active.
	/// </summary>
	[Parameter]
	public NavLinkMatch Match { get; set; }

	[Inject] private NavigationManager Nav { get; set; } = null!;

	private bool isActive;
	/// <summary>
	/// The link target comes from the captured "href" attribute, so a link without one is never
	/// active.
	/// </summary>
	private string? Href => AdditionalAttributes != null && AdditionalAttributes.TryGetValue("href", out var value) ? value as string : null;
	private string? Class => AdditionalAttributes != null && AdditionalAttributes.TryGetValue("class", out var value) ? value as string : null;

	/// <inheritdoc />
	protected override void OnInitialized() => Nav.LocationChanged += OnLocationChanged;
	/// <inheritdoc />
	protected override void OnParametersSet()
	{
		isActive = Matches(Href);
		UpdateCssClass();
	}

	/// <summary>
	/// Re-renders only when the active state flips, so navigating between other pages costs no
	/// render for links whose state stays the same.
	/// </summary>
	private void OnLocationChanged(object? sender, LocationChangedEventArgs args)
	{
		var prev = isActive;
		isActive = Matches(Href);
		if (prev == isActive)
			return;
		UpdateCssClass();
		StateHasChanged();
	}

	private bool Matches(string? url)
	{
		// With no href there is nothing to compare against, so the link stays inactive.
		if (url == null) return false;
		return Match switch
		{
			NavLinkMatch.Prefix => Nav.IsPrefixMatch(url),
			NavLinkMatch.All => Nav.IsFullMatch(url),
			_ => throw new ArgumentOutOfRangeException(),
		};
	}

	private void UpdateCssClass()
	{
		CssClass = isActive ? ActiveClass ?? "active" : null;
		// Keeps any caller-supplied class and appends the active class. For example "nav-link"
		// becomes "nav-link active" when active and "nav-link " when inactive. With no caller
		// class the result is " active".
		CssClass = Class + " " + CssClass;
	}

	/// <inheritdoc />
	public void Dispose() => Nav.LocationChanged -= OnLocationChanged;

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "a");
		// The class attribute is added after the captured attributes, so it replaces any "class"
		// passed in by the caller.
		__builder.AddMultipleAttributes(1, AdditionalAttributes);
		__builder.AddAttribute(2, "class", CssClass);
		__builder.AddContent(3, ChildContent);
		__builder.CloseElement();
	}
}
