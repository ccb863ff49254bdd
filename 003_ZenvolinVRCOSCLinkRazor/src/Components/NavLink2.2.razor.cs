/*
 * Renders an anchor whose class list gains an active class while the current location matches its
 * href, using the chosen NavLinkMatch rule. The href and base class are read from the unmatched
 * attributes. The active state is computed when parameters are set and again on each
 * LocationChanged event. The component subscribes to that event on initialization and unsubscribes
 * on Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Zenvolin.VRC.OSCLink.Razor.Extensions;

namespace Zenvolin.VRC.OSCLink.Razor.Components;

public class NavLink2 : ComponentBase, IDisposable
{
    private bool isActive;

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }
    [Parameter] public NavLinkMatch Match { get; set; } = NavLinkMatch.Prefix;
    [Parameter] public string? ActiveClass { get; set; }
    protected string? CssClass { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = null!;

    private string? Href => AdditionalAttributes is not null && AdditionalAttributes.TryGetValue("href", out var value) ? value as string : null;
    private string? Class => AdditionalAttributes is not null && AdditionalAttributes.TryGetValue("class", out var value) ? value as string : null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "a");
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        // This comes after the attribute splat, so the computed class, which already includes any
        // passed-in class, overrides it.
        builder.AddAttribute(2, "class", CssClass);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }

    protected override void OnInitialized() => Nav.LocationChanged += OnLocationChanged;

    protected override void OnParametersSet()
    {
        isActive = Matches(Href!);
        UpdateCssClass();
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs args)
    {
        var oldState = isActive;
        isActive = Matches(Href!);
        // Re-rendering happens only when the active state flips, so navigations that leave it
        // unchanged cost no render.
        if (isActive == oldState) return;

        UpdateCssClass();
        StateHasChanged();
    }

    private bool Matches(string url)
    {
        if (url is null) return false;
        return Match switch
        {
            NavLinkMatch.All => Nav.IsFullMatch(url),
            NavLinkMatch.Prefix => Nav.IsPrefixMatch(url),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    private void UpdateCssClass()
    {
        CssClass = isActive ? ActiveClass ?? "active" : null;
        // Example: class "nav-link" with no ActiveClass gives "nav-link active" when active and
        // "nav-link " otherwise.
        CssClass = $"{Class} {CssClass}";
    }

    public void Dispose() => Nav.LocationChanged -= OnLocationChanged;
}
