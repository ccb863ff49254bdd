/*
 * Renders its child content only when the injected environment name appears in the comma-separated
 * Include list. With Include "Development,Staging", the content shows in either environment.
 * Entries are not trimmed, and the match is case-sensitive.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Zenvolin.VRC.OSCLink.Razor.Components;

public class Environment : ComponentBase
{
    private bool enabled = false;

    [Parameter]
    [EditorRequired]
    public string Include { get; set; } = "";

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void OnParametersSet()
    {
        // Recomputed on every parameter set, so a changed Include takes effect on the next render.
        this.enabled = this.Include
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Contains(Env.EnvironmentName);
    }

    [Inject]
    private OSCLink.Shared.IEnvironment Env { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (this.enabled)
            __builder.AddContent(0, this.ChildContent);
    }
}
