/*
 * A two-axis control whose X and Y go to the horizontal and vertical movement inputs.
 */
using Zenvolin.VRC.OSCLink.Razor.Services;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.Controls;

public class MovementMenuControl : TwoAxisInputMenuControl {
    protected override string AddressHorizontal => "/input/Horizontal";
    protected override string AddressVertical => "/input/Vertical";
}
