using Microsoft.AspNetCore.Components.Rendering;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Modals;

/// <summary>
///  Provides a prompt that takes no input value and returns the selected value.
/// </summary>
/// <typeparam name="T">The output value type.</typeparam>
public class SelectPrompt<T> : Prompt<Services.Modals.None, T>
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Adds nothing to the base rendering; the subclass only fixes the input type to None.
        base.BuildRenderTree(builder);
    }
}
