/*
 * Renders one Toast model as Bootstrap toast markup, including the data attributes Bootstrap's
 * toast script reads for delay and auto-hide. Colours come from the model's style. The layout has
 * two shapes. If any of author, image or timestamp is set, a header row with those parts and the
 * close button sits above the body. Otherwise a single flex row holds the body and close button.
 * Derived properties recompute the delay and the extra CSS classes each time they are read.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.Utilities.Formatting;

namespace Zenvolin.VRC.OSCLink.Razor.Services.Js;

public class ToastTemplate : ComponentBase
{
    [Parameter] public Toast Model { get; set; } = null!;

    /// <summary>
    /// -1 is the value that marks a toast as not auto-hiding.
    /// </summary>
    private string AutoHide => AutoHideMs == -1 ? "false" : "true";

    /// <summary>
    /// An explicit delay wins. Otherwise a closable toast stays until closed (-1), and one without
    /// a close button hides after 500 ms. For example, ShowCloseButton true with no delay gives
    /// data-bs-delay -1 and data-bs-autohide false.
    /// </summary>
    private int AutoHideMs => Model.AutoHideMilliseconds ?? (Model.ShowCloseButton ? -1 : 500);

    private IEnumerable<string> ToastStyles
    {
        get
        {
            if (Model.Style != BootstrapStyle.Default)
                yield return $"text-bg-{Model.Style.CssName()}";
            // Light toasts also get border-0 alongside their text-bg class.
            if (Model.Style == BootstrapStyle.Light)
                yield return "border-0";
        }
    }

    private IEnumerable<string> ButtonStyles
    {
        get
        {
            // Only the header-less layout puts the button directly on the coloured background.
            // That is the only case where a dark style needs the white close icon.
            if (!HasHeader && Model.Style.IsDark())
                yield return "btn-close-white";
        }
    }

    private bool HasHeader => Model is {Author: not null} or {Image: not null} or {Timestamp: not null};

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", Model.Id);
        builder.AddAttribute(2, "class", "toast " + ToastStyles.Join(" "));
        builder.AddAttribute(3, "role", "alert");
        builder.AddAttribute(4, "aria-live", "assertive");
        builder.AddAttribute(5, "aria-atomic", "true");
        builder.AddAttribute(6, "data-bs-delay", AutoHideMs);
        builder.AddAttribute(7, "data-bs-autohide", AutoHide);

        if (HasHeader)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "toast-header");
            if (Model.Image is not null)
            {
                builder.OpenElement(10, "img");
                builder.AddAttribute(11, "src", Model.Image);
                builder.AddAttribute(12, "alt", Model.Author);
                builder.CloseElement();
            }
            if (Model.Author is not null)
            {
                builder.OpenElement(13, "strong");
                builder.AddAttribute(14, "class", "me-auto");
                builder.AddContent(15, Model.Author);
                builder.CloseElement();
            }
            if (Model.Timestamp is { } timestamp)
            {
                builder.OpenElement(16, "small");
                builder.AddAttribute(17, "class", "text-muted");
                // The age is taken from local DateTime.Now at render time and only changes when
                // the toast renders again.
                builder.AddContent(18, (DateTime.Now - timestamp).FormatDisplayShort());
                builder.CloseElement();
            }
            if (Model.ShowCloseButton)
                AddCloseButton(builder, 19, "btn-close " + ButtonStyles.Join(" "));
            builder.CloseElement();

            // Sequence numbers 19–23 are reserved for AddCloseButton, which uses seq through
            // seq+4.
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "toast-body");
            builder.AddContent(26, Model.Message);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "d-flex");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "toast-body");
            builder.AddContent(31, Model.Message);
            builder.CloseElement();
            if (Model.ShowCloseButton)
                AddCloseButton(builder, 32, "btn-close " + ButtonStyles.Join(" ") + " me-2 m-auto");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private static void AddCloseButton(RenderTreeBuilder builder, int seq, string cssClass)
    {
        builder.OpenElement(seq, "button");
        builder.AddAttribute(seq + 1, "type", "button");
        builder.AddAttribute(seq + 2, "class", cssClass);
        builder.AddAttribute(seq + 3, "data-bs-dismiss", "toast");
        builder.AddAttribute(seq + 4, "aria-label", "Close");
        builder.CloseElement();
    }
}
