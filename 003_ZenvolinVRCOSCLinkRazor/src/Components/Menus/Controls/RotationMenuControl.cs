/*
 * A two-axis control whose X and Y go to the horizontal and vertical look inputs.
 */
namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.Controls;

public class RotationMenuControl : TwoAxisInputMenuControl {
    protected override string AddressHorizontal => "/input/LookHorizontal";
    protected override string AddressVertical => "/input/LookVertical";
}
