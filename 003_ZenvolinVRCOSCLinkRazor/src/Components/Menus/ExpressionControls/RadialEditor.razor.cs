/*
 * Radial picker that turns the pointer's angle around its centre into a value from 0 to 1. After
 * each render it measures its element, and pointer moves and clicks on the overlay pass page
 * coordinates to SetValue. SetValue normalises the pointer against those bounds and moves the
 * cursor graphic. Once the pointer is far enough out, it maps the angle to a fraction, snaps it,
 * guards the wrap at the top and raises ValueChanged. The ring fill, indicator and label are all
 * drawn from Value.
 */
using System;
using System.Numerics;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;

public class RadialEditor : ComponentBase
{
    /// <summary>
    /// This is the fraction of the normalised radius at which the value starts following the
    /// pointer, and it also limits how far the cursor graphic travels.
    /// </summary>
    private static readonly float DeadZone = 0.5f;
    private static readonly float[] SnapPoints = { 0.25f, 0.5f, 0.75f };
    private static readonly float SnapTolerance = 0.02f;

    private ElementReference editorElement;
    
    private Vector2 pos;
    private Vector2 size;

    /// <summary>
    /// The coordinates are percentages, and (50,50) keeps the cursor at the centre until the
    /// pointer moves.
    /// </summary>
    private Vector2 currentCursor = new(50);
    
    /// <summary>
    /// (v * 1.05 + 1) * 50 maps each component from -1..1 to a percentage, with the 1.05 pushing
    /// the indicator slightly beyond the ring.
    /// </summary>
    private Vector2 Indicator => (VectorUtility.FromAngle((-Value + 0.5f) * MathF.PI*2f) * 1.05f + Vector2.One) * 50;

    [Inject] private JsHelpers Js { get; set; }
    
    [Parameter] public float Value { get; set; }
    [Parameter] public EventCallback<float> ValueChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "overlay");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOverlayClicked));
        builder.AddAttribute(3, "onpointermove", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerMove));
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "menu-radial_editor");
        builder.AddElementReferenceCapture(7, element => editorElement = element);

        builder.OpenElement(8, "svg");
        builder.AddAttribute(9, "class", "menu-radial_editor-ring");
        builder.AddAttribute(10, "style", $"--a: {Value * 100f}%");
        builder.AddMarkupContent(11,
            "<circle id=\"border\" r=\"49%\" cx=\"50%\" cy=\"50%\"></circle>" +
            "<circle id=\"background\" r=\"31%\" cx=\"50%\" cy=\"50%\"></circle>" +
            "<circle id=\"ring_empty\" r=\"40%\" cx=\"50%\" cy=\"50%\"></circle>" +
            "<circle id=\"ring_fill\" r=\"40%\" cx=\"50%\" cy=\"50%\"></circle>");
        builder.CloseElement();

        builder.OpenElement(13, "svg");
        builder.AddAttribute(14, "class", "menu-editor-cursor");
        builder.AddAttribute(15, "style", $"--x: {currentCursor.X}%; --y: {currentCursor.Y}%");
        builder.AddMarkupContent(16,
            "<circle r=\"48%\" cx=\"50%\" cy=\"50%\"></circle>" +
            "<circle r=\"30%\" cx=\"50%\" cy=\"50%\"></circle>" +
            "<circle r=\"11%\" cx=\"50%\" cy=\"50%\"></circle>");
        builder.CloseElement();

        builder.OpenElement(18, "svg");
        builder.AddAttribute(19, "class", "menu-radial_editor-indicator");
        builder.AddAttribute(20, "style", $"--x: {Indicator.X}%; --y: {Indicator.Y}%; --r: {Value}turn");
        builder.AddMarkupContent(21, "<rect width=\"94%\" height=\"94%\" x=\"3%\" y=\"3%\"></rect>");
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "menu-radial_editor-label no-select");
        builder.AddContent(25, Value.ToString("P0"));
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The bounds are measured after every render, not only the first, so SetValue uses the
        // current position and size.
        var bounds = await editorElement.GetBoundingBox(Js);
        pos = new Vector2(bounds.Location.X, bounds.Location.Y);
        size = new Vector2(bounds.Size.Width, bounds.Size.Height);
    }

    private async Task SetValue(Vector2 cursor)
    {
        // Inside the box this gives 0..1 per axis, then -1..1 centred on 0. For example, a box at
        // (100,100) with size (200,200) and the pointer at (250,200) gives (0.5,0).
        var norm = ((cursor - pos) / size);
        norm = norm * 2f - Vector2.One;
        var range = norm.Length();
        // Length is clamped at DeadZone and scaled, so range reaches 1 once the pointer is half a
        // radius or more from the centre.
        range = MathF.Min(range, DeadZone) / DeadZone;
        norm = VectorUtility.Normalize(norm) * range;
        norm = VectorUtility.CoalesceNaN(norm);

        // At range 1 the cursor sits 25 points from the centre; for example, direction (1,0) gives
        // (75,50).
        currentCursor = (norm * DeadZone * 0.5f + new Vector2(0.5f)) * 100f;

        // Inside the dead zone only the cursor moves and Value stays unchanged.
        if (range < 1f)
            return;

        // The angle is measured clockwise from straight up in page coordinates: up gives 0, right
        // 0.25, down 0.5 and left 0.75.
        var fraction = (-MathF.Atan2(norm.X, norm.Y) + MathF.PI)/(MathF.PI*2f);

        // The first snap point within 0.02 wins, so for example 0.515 becomes 0.5.
        foreach (var snapPoint in SnapPoints)
        {
            if (Math.Abs(fraction - snapPoint) > SnapTolerance)
                continue;

            fraction = snapPoint;
            break;
        }

        // A change of half a turn or more means the pointer crossed the top, so the value clamps
        // to 1 if it was above 0.5 and to 0 otherwise; for example, Value 0.9 with fraction 0.05
        // gives 1. The negated comparison also clamps NaN.
        if(!(MathF.Abs(fraction-Value) < 0.5f))
            fraction = Value > 0.5 ? 1 : 0;

        fraction = MathF.Round(fraction, 3);

        // ValueChanged is skipped when the rounded fraction matches the current value, so repeated
        // pointer moves at the same angle raise no callbacks.
        if (Math.Abs(Value - fraction) > 0.0001)
        {
            Value = fraction;

            await ValueChanged.InvokeAsync(Value);
        }
    }
    
    private async Task OnPointerMove(PointerEventArgs e)
    {
        await SetValue(new Vector2((float)e.PageX, (float)e.PageY));
    }

    private async Task OnOverlayClicked(MouseEventArgs e)
    {
        await SetValue(new Vector2((float)e.PageX, (float)e.PageY));
    }
}
