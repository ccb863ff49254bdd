using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.Utilities;
using System.Drawing;
using System.Numerics;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;

/// <summary>
/// Dial editor that turns the pointer position into a 0-1 value. The full-page overlay catches
/// pointer moves and clicks even outside the ring.
/// </summary>
public class RadialEditor : ComponentBase {
    private ElementReference editorElement;
    private Vector2 pos, size;

    /// <summary>
    /// Represents a snap point on the outer ring.
    /// Since VRChat operates with angle wrapping 0-360,
    /// the given values must be normalized to 0-1.
    /// </summary>
    private static readonly float[] SnapPoints = [0.25f, 0.5f, 0.75f];
    /// <summary>
    /// The distance by which to snap to snap points in normalized 0-1 space.
    /// </summary>
    private static readonly float SnapTolerance = 0.02f;
    /// <summary>
    /// Distance from the middle at which the cursor is positioned when at 0.5f.
    /// </summary>
    private static readonly float DeadZone = 0.5f;
    /// <summary>
    /// The current position of where the ring is being pulled to. [0-100].
    /// </summary>
    private Vector2 currentCursor = new(50);

    /// <summary>
    /// Value of the float the user is editing. [0-1]
    /// </summary>
    [Parameter]
    public float Value { get; set; }

    [Parameter]
    public EventCallback<float> ValueChanged { get; set; }

    /// <summary>
    /// Indicator is the circle that represents the current 0-1 angle value of the float.
    /// </summary>
    private Vector2 Indicator =>
        (VectorUtility.FromAngle((-Value + 0.5f) * MathF.PI * 2.0f) * 1.05f + Vector2.One) * 50.0f;

    [Inject]
    private JsHelpers Js { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder) {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "overlay");
        __builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOverlayClicked));
        __builder.AddAttribute(3, "onpointermove", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerMove));
        __builder.CloseElement();
        __builder.AddMarkupContent(4, "\r\n");
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "menu-radial_editor");
        __builder.AddElementReferenceCapture(7, __value => editorElement = __value);
        __builder.OpenElement(8, "svg");
        __builder.AddAttribute(9, "class", "menu-radial_editor-ring");
        __builder.AddAttribute(10, "style", "--a: " + (Value * 100f) + "%");
        __builder.AddMarkupContent(11, "<circle id=\"border\" r=\"49%\" cx=\"50%\" cy=\"50%\"></circle>\r\n        <circle id=\"background\" r=\"31%\" cx=\"50%\" cy=\"50%\"></circle>\r\n        <circle id=\"ring_empty\" r=\"40%\" cx=\"50%\" cy=\"50%\"></circle>\r\n        <circle id=\"ring_fill\" r=\"40%\" cx=\"50%\" cy=\"50%\"></circle>");
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\r\n\r\n    ");
        __builder.OpenElement(13, "svg");
        __builder.AddAttribute(14, "class", "menu-editor-cursor");
        __builder.AddAttribute(15, "style", "--x: " + currentCursor.X + "%; --y: " + currentCursor.Y + "%");
        __builder.AddMarkupContent(16, "<circle r=\"48%\" cx=\"50%\" cy=\"50%\"></circle>\r\n        <circle r=\"30%\" cx=\"50%\" cy=\"50%\"></circle>\r\n        <circle r=\"11%\" cx=\"50%\" cy=\"50%\"></circle>");
        __builder.CloseElement();
        __builder.AddMarkupContent(17, "\r\n\r\n    ");
        __builder.OpenElement(18, "svg");
        __builder.AddAttribute(19, "class", "menu-radial_editor-indicator");
        __builder.AddAttribute(20, "style", "--x: " + Indicator.X + "%; --y: " + Indicator.Y + "%; --r: " + Value + "turn");
        __builder.AddMarkupContent(21, "<rect width=\"94%\" height=\"94%\" x=\"3%\" y=\"3%\"></rect>");
        __builder.CloseElement();
        __builder.AddMarkupContent(22, "\r\n\r\n    ");
        __builder.OpenElement(23, "div");
        __builder.AddAttribute(24, "class", "menu-radial_editor-label no-select");
        __builder.AddContent(25, Value.ToString("P0"));
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Re-measured after every render, not just the first, so SetValue always maps the pointer
    /// against the editor's current box.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender) {
        RectangleF box = await editorElement.GetBoundingBox(Js);
        pos = new Vector2(box.X, box.Y);
        size = new Vector2(box.Width, box.Height);
    }

    private async Task SetValue(Vector2 cursor) {
        // Compute the cursor angle and distance in [x][y] coordinates.
        Vector2 relativeCursor = (cursor - pos) / size;
        // Maps the editor box to [-1, 1] with the centre at 0, e.g. the middle of the right edge
        // becomes (1, 0).
        relativeCursor = relativeCursor * 2 - Vector2.One;
        float length = relativeCursor.Length();
        // Distance is rescaled so DeadZone reaches 1 and anything farther stays 1: a distance of
        // 0.25 gives 0.5, and 0.8 gives 1.
        length = MathF.Min(length, DeadZone) / DeadZone;
        relativeCursor = VectorUtility.Normalize(relativeCursor) * length;
        relativeCursor = VectorUtility.CoalesceNaN(relativeCursor);

        // Clamp the cursor-position to the deadzone distance
        currentCursor = (relativeCursor * DeadZone * 0.5f + new Vector2(0.5f)) * 100.0f;

        // Disallow changes if the cursor is within the deadzone for extra accidental-movement safety.
        if (length < 1.0f) {
            // Value changes only once the pointer is at least DeadZone from the centre.
            return;
        }

        // Convert into VRChat [0-1] angle representation
        // (+ 180 because atan2 uses -180 to 180 instead of VRChat's 0 - 360)
        float vrcAngle = (-MathF.Atan2(relativeCursor.X, relativeCursor.Y) + MathF.PI) / (2.0f * MathF.PI);

        // Snap to snap points
        foreach (float snapPoint in SnapPoints) {
            // The angle is 0 straight up and grows clockwise on screen: right gives 0.25, bottom
            // 0.5 and left 0.75. Only the first snap point within tolerance applies, e.g. 0.235
            // becomes 0.25.
            if (Math.Abs(vrcAngle - snapPoint) <= SnapTolerance) {
                vrcAngle = snapPoint;
                break;
            }
        }

        // Wrap the value around 0/1
        if (MathF.Abs(vrcAngle - Value) >= 0.5f) {
            // A jump of half a turn or more is taken as crossing the top seam and held at the
            // nearer end. From 0.95, a pointer at 0.02 gives 1, not 0.02.
            vrcAngle = Value > 0.5d ? 1.0f : 0.0f;
        }

        // Round it to deny very small references to the original value (due to snapping for example).
        vrcAngle = MathF.Round(vrcAngle, 3);

        // The value is rounded to three decimals above, so a change only counts from 0.001 upward
        // and repeated moves at the same angle send nothing.
        if (Math.Abs(Value - vrcAngle) > 0.0001d) {
            // Set locally so the next pointer move compares against the new value before the
            // parent re-renders.
            Value = vrcAngle;
            await ValueChanged.InvokeAsync(Value);
        }
    }

    /// <summary>
    /// PageX and PageY are compared against pos, so the measured box must use the same coordinate
    /// space.
    /// </summary>
    private async Task OnPointerMove(PointerEventArgs e) {
        await SetValue(new Vector2((float)e.PageX, (float)e.PageY));
    }

    /// <summary>
    /// A click sets the value at the clicked point.
    /// </summary>
    private async Task OnOverlayClicked(MouseEventArgs e) {
        await SetValue(new Vector2((float)e.PageX, (float)e.PageY));
    }
}
