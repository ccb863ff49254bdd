/*
 * A tab adds itself to a cascading TabManager on initialization and removes itself on disposal. It
 * renders its content only while Visible is true, a flag it never sets itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Tabs;

public class Tab : ComponentBase, IDisposable
{
    public bool Visible { get; set; }

    [Parameter, EditorRequired] public string Name { get; set; } = "";

    [Parameter, EditorRequired] public RenderFragment ChildContent { get; set; } = null!;

    [Parameter] public RenderFragment<Tab>? HeaderTemplate { get; set; }

    /// <summary>
    /// Null when no TabManager cascades from above, in which case the tab never registers.
    /// </summary>
    [CascadingParameter] public TabManager? TabManager { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Visible)
            builder.AddContent(0, ChildContent);
    }

    protected override void OnInitialized()
        => TabManager?.Add(this);

    public void Dispose()
        => TabManager?.Remove(this);
}
