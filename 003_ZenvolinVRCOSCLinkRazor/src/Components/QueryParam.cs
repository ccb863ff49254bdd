using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.VRC.OSCLink.Razor.Extensions;
using Zenvolin.VRC.OSCLink.Razor.Services;

namespace Zenvolin.VRC.OSCLink.Razor.Components;

/// <summary>
///   Hooks into a query parameter of the current URI.
///   <para>
///     - Uses the <see cref="NavigationManager"/>'s change events to keep itself up to date.
///   </para>
/// </summary>
public class QueryParam<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)] T> : ComponentBase, IDisposable
{
	/// <summary>
	///   Whether to replace existing history entry or create a new one
	/// </summary>
	[Parameter]
	public bool Replace { get; set; }
	/// <summary>
	///   The current value for this component (or existing value if the input/output callback variant is used).
	/// </summary>
	[Parameter, EditorRequired]
	public T? Value { get; set; }
	/// <summary>
	///   A callback that updates the bound value (or output value if the input/output parameter variant is used).
	/// </summary>
	[Parameter, EditorRequired]
	public EventCallback<T?> ValueChanged { get; set; }

	/// <summary>
	///   An expression that identifies the value given to parameter <see cref="Value"/>.
	///   <br />
	///   If <see cref="Name"/> is unset, this defines the query parameter name.
	/// </summary>
	[Parameter, EditorRequired]
	public Expression<Func<T?>> ValueExpression
	{
		get => valueExpression;
		set => identifier = FieldIdentifier.Create(valueExpression = value);
	}

	/// <summary>
	///   Query parameter name.
	///   <para>
	///     Required if presence of <see cref="ValueExpression"/> is inconclusive.
	///   </para>
	/// </summary>
	[Parameter]
	public string? Name { get; set; }

	/// <inheritdoc />
	protected override void OnInitialized()
	{
		// Reads the query first so that a value already in the address wins over the bound value.
		// The result is then written back, and only after that does the component subscribe.
		// Setting initialized last keeps OnParametersSet from pushing anything before this sync.
		TryUpdateFromQuery();
		Console.WriteLine($"Initial Value {Key} {Value}");
		Set();
		Query.QueryChanged += OnQueryChanged;
		initialized = true;
	}

	/// <inheritdoc />
	protected override void OnAfterRender(bool firstRender)
	{
	}

	/// <inheritdoc />
	protected override void OnParametersSet()
	{
		// Only synchronize after the first copy of the value has synced with the query.
		if (!initialized)
			return;
		// The field holds the last value pushed, so the URL is written only when the bound value
		// actually changes.
		if (!ChangeDetection.SetValue(ref value, Value))
			return;
		Console.WriteLine($"Pluh " + Key);
		Set();
	}

	/// <inheritdoc />
	public void Dispose()
	{
		if (!initialized)
			return;
		Query.QueryChanged -= OnQueryChanged;
		Console.WriteLine($"Grah " + Key);
		// Disposal removes the key from the address and resets the bound value to default, so the
		// parameter does not outlive the component.
		Query.Remove(Key, new NavigationOptions { ReplaceHistoryEntry = Replace  });
		Value = default;
		ValueChanged.InvokeAsync(Value);
	}

	#region Implementation

	[Inject] private QueryNavigationManager Query { get; set; } = null!;

	private bool initialized;
	private T? value;
	private FieldIdentifier identifier;
	private Expression<Func<T?>> valueExpression = null!;
	private string Key => Name ?? identifier.FieldName ?? throw new ArgumentException($"Either {nameof(Name)} or {nameof(ValueExpression)} must be set.");

	private void Set()
	{
		// A default value removes the key instead of writing it, so unset values never appear in
		// the URL.
		if (ChangeDetection.Equals<T?>(Value, default))
		{
			Query.Remove(Key, new NavigationOptions { ReplaceHistoryEntry = Replace });
		}
		else
		{
			Query.Set(Key, Value, new NavigationOptions { ReplaceHistoryEntry = Replace });
		}
	}

	private void OnQueryChanged(EventArgs e)
	{
		TryUpdateFromQuery();
	}

	private void TryUpdateFromQuery()
	{
		// A missing key yields default(T), which then resets the bound value.
		var newValue = Query.Get(Key, default(T?));
		if (ChangeDetection.Equals<T?>(Value, newValue))
			return;
		Value = newValue;
		ValueChanged.InvokeAsync(Value);
	}

	/// <summary>
	/// Renders nothing; this component only syncs state.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
	}

	#endregion
}
