using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.Utilities;

using static Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers;

namespace Zenvolin.VRC.OSCLink.Razor.Components;

public sealed class HtmlElement : ComponentBase
{
    /// <summary>The name of the encapsulating HTML element. Nothing is rendered if it is null or empty.</summary>
    [Parameter, EditorRequired]
    public string? Name { get; set; }

    /// <summary>Elements to encapsulate with the encapsulating HTML element.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Additional attributes to specify on the HTML element.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Sequence numbers are fixed, so the render tree diff stays stable across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An empty or null Name renders nothing, not even ChildContent.
        if (this.Name.IsNullOrEmpty())
            return;

        builder.OpenElement(0, Name);

        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddContent(2, ChildContent);

        builder.CloseElement();
    }
}
