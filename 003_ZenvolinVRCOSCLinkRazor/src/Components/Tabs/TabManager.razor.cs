using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Tabs;

/// <summary>
///   Tab manager for given <see cref="Tab"/> components.
/// </summary>
public class TabManager : ComponentBase
{
	private readonly List<Tab> _tabs = new();
	/// <summary>
	/// This is an index into _tabs. When Tab names no registered tab, it falls back to 0, so the
	/// first tab shows.
	/// </summary>
	private int active;

	/// <summary>
	///   The current tab's name.
	/// </summary>
	/// <remarks>
	///   This is supposed to be given to <see cref="TabChanged"/> as a bindable value. Or make a QueryParam component if you want to get fancy.
	/// </remarks>
	[Parameter]
	public string? Tab { get; set; }

	/// <summary>
	///   For binding <see cref="Tab"/>.
	/// </summary>
	[Parameter]
	public EventCallback<string?> TabChanged { get; set; }
	/// <summary>
	///   Tab declarations. Better have some <see cref="Tab"/> components in here.
	/// </summary>
	[Parameter]
	public RenderFragment ChildContent { get; set; } = null!;

	/// <summary>
	///   Adds a new tab.
	/// </summary>
	public void Add(Tab tab)
	{
		_tabs.Add(tab);
		// Tabs register after the parameters are set, so the named tab is looked up again.
		active = Math.Max(0, _tabs.FindIndex(x => x.Name == Tab));
		// Re-renders so the header includes tabs that register themselves during their own
		// initialization.
		StateHasChanged();
	}

	/// <summary>
	///   Remove a tab.
	/// </summary>
	public void Remove(Tab tab)
	{
		_tabs.Remove(tab);
		StateHasChanged();
	}

	/// <inheritdoc />
	protected override void OnParametersSet()
	{
		// Try find the active tab id.
		active = Math.Max(0, _tabs.FindIndex(x => x.Name == Tab));
	}

	private async Task Select(int id)
	{
		// Sets the index immediately so the clicked tab shows even if TabChanged is unbound. The
		// callback fires only when the name actually changes.
		var newTab = _tabs[active = id].Name;
		if (newTab == Tab)
			return;
		await TabChanged.InvokeAsync(newTab);
	}

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<CascadingValue<TabManager>>(0);
		__builder.AddComponentParameter(1, "Value", this);
		// Fixed because the manager instance never changes, so tabs do not need to be re-notified.
		__builder.AddComponentParameter(2, "IsFixed", true);
		__builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(__builder2 =>
		{
			__builder2.OpenElement(4, "div");
			__builder2.AddAttribute(5, "class", "tab-header");

			for (var i = 0; i < _tabs.Count; i++)
			{
				var tab = _tabs[i];
				// Runs before ChildContent renders below, so each Tab reads the selection that is
				// current for this pass.
				tab.Visible = active == i;
				__builder2.OpenElement(6, "button");
				__builder2.AddAttribute(7, "class", "tab-header-item btn " + (tab.Visible ? "tab-header--selected" : ""));
				// Copies the loop variable; otherwise every click handler would capture the final
				// value of i.
				var tabId = i;
				__builder2.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(tabId)));
				if (tab.HeaderTemplate != null)
					__builder2.AddContent(9, tab.HeaderTemplate.Invoke(tab));
				else
					__builder2.AddContent(10, tab.Name);
				__builder2.CloseElement();
			}

			__builder2.CloseElement();
			__builder2.AddMarkupContent(11, "\r\n    \r\n    ");
			__builder2.AddContent(12, ChildContent);
		}));
		__builder.CloseComponent();
	}
}
