/*
 * Renders its child content only when the injected environment's name is one of the
 * comma-separated names in Include, and rechecks that each time parameters are set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Razor.Components;

public class Environment : ComponentBase
{
    private bool enabled = false;

    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter, EditorRequired] public string Include { get; set; } = "";

    /// <summary>
    /// Entries are compared exactly and case-sensitively, with no trimming, so "Dev, Prod" does not
    /// match "Prod".
    /// </summary>
    protected override void OnParametersSet()
        => enabled = Include.Split(',', StringSplitOptions.RemoveEmptyEntries).Contains(Env.EnvironmentName);

    [Inject] private IEnvironment Env { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (enabled)
            builder.AddContent(0, ChildContent);
    }
}
