/*
 * Two-axis control whose X value goes to /input/LookHorizontal and Y value to /input/LookVertical,
 * with reading, writing and resetting all inherited from TwoAxisInputMenuControl.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.Controls;

public class RotationMenuControl : TwoAxisInputMenuControl
{
    /// <inheritdoc />
    protected override string AddressHorizontal => "/input/LookHorizontal";

    /// <inheritdoc />
    protected override string AddressVertical => "/input/LookVertical";

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        base.BuildRenderTree(builder);
    }
}
