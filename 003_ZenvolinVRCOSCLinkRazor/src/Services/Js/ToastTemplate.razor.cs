/*
 * Renders one Toast as Bootstrap toast markup, built by hand in BuildRenderTree. The computed
 * properties turn the model's options into class lists and data-bs attributes, and HasHeader picks
 * between two layouts. One is a toast-header strip holding image, author, elapsed time and close
 * button above the body; the other is a single flex row with the body and the close button beside
 * it. Message lines become separate divs in either layout.
 */
using System.Collections;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.Utilities;
using Zenvolin.Utilities.Formatting;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.Razor.Extensions;

namespace Zenvolin.VRC.OSCLink.Razor.Services.Js;

public class ToastTemplate : ComponentBase
{
    [Parameter, EditorRequired] public Toast? Model { get; set; }

    #region Render Variables

    
    private string AutoHide => AutoHideMs == -1
        ? "false"
        : "true";

    /// <summary>
    /// An unset AutoHideMilliseconds falls back to 500 when there is no close button and to -1
    /// otherwise; e.g. null with ShowCloseButton false gives data-bs-delay 500 and autohide true,
    /// while -1 always gives autohide false.
    /// </summary>
    private int AutoHideMs => Model?.AutoHideMilliseconds ?? (Model?.ShowCloseButton == false
        ? 500
        : -1);

    private IEnumerable<string> ToastStyles
    {
        get
        {
            // Default adds no background class; Light also gets border-0 in addition to its
            // text-bg class.
            if (Model.Style != BootstrapStyle.Default) 
                yield return "text-bg-" + Model.Style.CssName();
            if (Model.Style == BootstrapStyle.Light) 
                yield return "border-0";
        }
    }

    private IEnumerable<string> ButtonStyles
    {
        get
        {
            // The white close button is chosen only for dark styles without a header, the layout
            // in which the button sits inside the styled body row instead of the header strip.
            if (!HasHeader && Model.Style.IsDark()) 
                yield return "btn-close-white";
        }
    }

    private bool HasHeader 
        => Model is { Author: not null } 
           or { Image: not null } 
           or { Timestamp: not null };

    #endregion

    /// <summary>
    /// Sequence numbers are literal and unique per source position, as Blazor's diffing expects, so
    /// the two layouts use separate ranges, 8-27 and 28-38.
    /// </summary>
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

            if (Model.Timestamp.HasValue)
            {
                // Elapsed time is measured against local DateTime.Now and computed once per
                // render.
                var now = DateTime.Now;
                var elapsed = now - Model.Timestamp.Value;
                builder.OpenElement(16, "small");
                builder.AddAttribute(17, "class", "text-muted");
                builder.AddContent(18, elapsed.FormatDisplayShort());
                builder.CloseElement();
            }

            if (Model.ShowCloseButton)
            {
                builder.OpenElement(19, "button");
                builder.AddAttribute(20, "type", "button");
                builder.AddAttribute(21, "class", "btn-close " + ButtonStyles.Join(" "));
                builder.AddAttribute(22, "data-bs-dismiss", "toast");
                builder.AddAttribute(23, "aria-label", "Close");
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "toast-body");
            // SplitLines is called with StringSplitOptions.None, so blank lines in the message
            // still get their own empty div.
            foreach (var line in Model.Message.SplitLines(StringSplitOptions.None))
            {
                builder.OpenElement(26, "div");
                builder.AddContent(27, line);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "d-flex");

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "toast-body");
            foreach (var line in Model.Message.SplitLines(StringSplitOptions.None))
            {
                builder.OpenElement(32, "div");
                builder.AddContent(33, line);
                builder.CloseElement();
            }
            builder.CloseElement();

            if (Model.ShowCloseButton)
            {
                builder.OpenElement(34, "button");
                builder.AddAttribute(35, "type", "button");
                // In the header-less layout the close button gets extra margin classes to place it
                // in the flex row next to the body.
                builder.AddAttribute(36, "class", "btn-close " + ButtonStyles.Join(" ") + " me-2 m-auto");
                builder.AddAttribute(37, "data-bs-dismiss", "toast");
                builder.AddAttribute(38, "aria-label", "Close");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
