using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Zenvolin.VRC.OSCLink.Razor.Extensions;

namespace Zenvolin.VRC.OSCLink.Razor.Components;

/// <summary>
///   <para>
///     A hyperlink component that applies custom CSS classes when it is matched by the current URI query parameter.
///   </para>
///   Sets the <see cref="ActiveClass"/> CSS class if the <see cref="Name"/> query parameter is equal to <see cref="Value"/>.
/// </summary>
public class QueryNavLink<T> : ComponentBase, IDisposable
{
	/// <summary>
	///   Query parameter name hook.
	///   <para>
	///     Required if presence of <see cref="ParamExpression"/> is inconclusive.
	///   </para>
	/// </summary>
	[Parameter]
	public string? Name { get; set; }

	/// <summary>
	///   Additional attributes which are placed on the HTML &lt;a&gt; element.
	/// </summary>
	[Parameter(CaptureUnmatchedValues = true)]
	public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

	private string CssClass => AdditionalAttributes.Class(active ? ActiveClass : null);

	/// <summary>
	///  CSS class to use when this navigation item is active.
	/// </summary>
	[Parameter]
	public string? ActiveClass { get; set; } = "active";

	[Parameter]
	public RenderFragment? ChildContent { get; set; }
	/// <summary>
	///   The current value for this component (or existing value if the input/output callback variant is used) to compare to.
	/// </summary>
	[Parameter, EditorRequired]
	public T? Param { get; set; }
	/// <summary>
	///   A callback that updates the bound value (or output value if the input/output parameter variant is used), if it is derived from the QueryParam.
	/// </summary>
	[Parameter, EditorRequired]
	public EventCallback<T> ParamChanged { get; set; }

	/// <summary>
	///   An expression that identifies the value given to parameter <see cref="Param"/>.
	/// </summary>
	[Parameter, EditorRequired]
	public Expression<Func<T?>> ParamExpression
	{
		get => paramExpression;
		// Caches the field identifier so that Key can fall back to the bound member's name when
		// Name is not given.
		set => identifier = FieldIdentifier.Create(paramExpression = value);
	}

	/// <summary>
	///   The value to compare against.
	///   If the value of <see cref="Param"/> is equal to this, the classes will be applied.
	/// </summary>
	[Parameter, EditorRequired]
	public T? Value { get; set; }

	[Inject] private NavigationManager Nav { get; set; } = null!;

	private FieldIdentifier identifier;
	private Expression<Func<T?>> paramExpression = null!;

	/// <summary>
	/// An explicit Name takes precedence over the name taken from the bound expression.
	/// </summary>
	private string Key => Name ?? identifier.FieldName ?? throw new ArgumentException($"Either {nameof(Name)} or {nameof(ParamExpression)} must be set.");

	private string Uri
	{
		get
		{
			// The href is the current address with only this key set to Value, so other query values
			// are carried along.
			return Nav.GetUriWithQueryParam(Key, Value);
		}
	}

	private bool active;

	/// <inheritdoc />
	protected override void OnParametersSet()
	{
		// The active state compares the bound Param with Value, not with the address, so it follows
		// the binding rather than the URL.
		var newActive = EqualityComparer<T>.Default.Equals(Param, Value);
		if (newActive == active)
			return;
		active = newActive;
		StateHasChanged();
	}

	/// <inheritdoc />
	protected override void OnInitialized() => Nav.LocationChanged += OnLocationChanged;
	/// <summary>
	/// Re-renders on every navigation so that the generated href picks up the other query values
	/// that changed.
	/// </summary>
	private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => StateHasChanged();
	/// <inheritdoc />
	public void Dispose() => Nav.LocationChanged -= OnLocationChanged;

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "a");
		__builder.AddMultipleAttributes(1, AdditionalAttributes);
		// The href is added after the captured attributes, so an href passed in by the caller is
		// replaced.
		__builder.AddAttribute(2, "href", Uri);
		__builder.AddAttribute(3, "class", CssClass);
		__builder.AddContent(4, ChildContent);
		__builder.CloseElement();
	}
}
