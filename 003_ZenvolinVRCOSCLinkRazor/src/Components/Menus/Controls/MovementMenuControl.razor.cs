/*
 * Two-axis control whose X value goes to /input/Horizontal and Y value to /input/Vertical, with
 * reading, writing and resetting all inherited from TwoAxisInputMenuControl.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.Controls;

public class MovementMenuControl : TwoAxisInputMenuControl
{
    /// <inheritdoc />
    protected override string AddressHorizontal => "/input/Horizontal";

    /// <inheritdoc />
    protected override string AddressVertical => "/input/Vertical";

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        base.BuildRenderTree(builder);
    }
}
