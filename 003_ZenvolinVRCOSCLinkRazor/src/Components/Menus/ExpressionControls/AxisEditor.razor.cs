/*
 * Turns pointer positions over the editor element into a two-axis value in [-1, 1] with Y pointing
 * up, and keeps a cursor marker position in percent of the element. OnAfterRenderAsync measures
 * the element's position and size after every render, and SetValue depends on those measurements
 * to normalize each pointer position. Both pointer handlers pass page coordinates to SetValue.
 * SetValue clamps the magnitude, snaps values near the centre or the four unit axes, updates the
 * marker and raises ValueChanged.
 */
namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;
using System.Numerics;

public partial class AxisEditor : ComponentBase
{
    /// <summary>
    /// Fraction of the half-size that maps to full magnitude; a pointer 80% of the way from centre
    /// to edge already gives length 1.
    /// </summary>
    static readonly float DeadZone = .8f;
    static readonly (Vector2 value, float range)[] SnapPoints = [
        (Vector2.Zero, .05f),
        (Vector2.UnitX, .02f),
        (Vector2.UnitY, .02f),
        (Vector2.UnitX * -1, .02f),
        (Vector2.UnitY * -1, .02f),
    ];

    private ElementReference editorElement;
    private Vector2 pos;
    private Vector2 size;
    /// <summary>
    /// Marker position in percent of the element, starting at the centre (50, 50).
    /// </summary>
    private Vector2 currentCursor = new Vector2(50);

    /// <inheritdoc/>
    [Parameter]
    public Vector2 Value { get; set; }

    /// <inheritdoc/>
    [Parameter]
    public EventCallback<Vector2> ValueChanged { get; set; }

    /// <summary>
    /// Splits Value into non-negative directional magnitudes; for example, (0.3, -0.6) gives Right
    /// 0.3, Down 0.6, Up 0 and Left 0.
    /// </summary>
    float Up => MathF.Max(Value.Y, 0);
    float Down => MathF.Max(-Value.Y, 0);
    float Left => MathF.Max(-Value.X, 0);
    float Right => MathF.Max(Value.X, 0);

    /// <inheritdoc/>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var box = await editorElement.GetBoundingBox(Js);
        pos = new Vector2(box.Location.X, box.Location.Y);
        size = new Vector2(box.Size.Width, box.Size.Height);

        if (firstRender){
            // Value has up as positive, the cursor has page Y growing downward.
            currentCursor = ((Value * new Vector2(1, -1) * DeadZone * .5f) + new Vector2(.5f)) * 100;
            StateHasChanged();
        }
    }

    private async Task SetValue(Vector2 cursor)
    {
        var norm = ((cursor - pos) / size);

        // rescale [0:1] to [-1:1]
        norm *= 2;
        norm -= Vector2.One;

        var range = norm.Length();
        // Clamps the length at DeadZone and rescales it to [0, 1], so a length of 0.4 becomes 0.5.
        range = MathF.Min(range, DeadZone) / DeadZone;
        norm = norm
            .Normalize()
            * range;
        norm = norm.CoalesceNaN();

        foreach (var (point, snapRange) in SnapPoints) {
            var threshold = snapRange * snapRange;
            var dist = Vector2.DistanceSquared(point, norm);

            // This skips the point unless dist ≤ 2·threshold, so the centre snaps within about
            // 0.0707 and each axis end within about 0.028.
            if (Math.Abs(threshold - dist) > threshold)
                continue;

            norm = point;
            break;
        }

        // Inverse of the normalization, scaled by DeadZone; (1, 0) puts the marker at 90%
        // horizontally and 50% vertically.
        currentCursor = ((norm * DeadZone * .5f) + new Vector2(.5f)) * 100;
        // Y is flipped because page Y grows downward.
        Value = norm * new Vector2(1,-1);
        await ValueChanged.InvokeAsync(Value);
    }

    private async Task OnPointerMove(PointerEventArgs e)
    {
        var pos = new Vector2((float)e.PageX, (float)e.PageY);
        await SetValue(pos);
    }
    private async Task OnOverlayClicked(MouseEventArgs e)
    {
        var pos = new Vector2((float)e.PageX, (float)e.PageY);
        await SetValue(pos);
    }

    [Inject]
    private JsHelpers Js { get; set; } = default!;
}
