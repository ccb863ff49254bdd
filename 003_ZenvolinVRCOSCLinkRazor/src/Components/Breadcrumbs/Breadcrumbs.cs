/*
 * Renders a Bootstrap breadcrumb list. Breadcrumbs writes the nav and ol wrapper around its
 * content. Each Breadcrumb writes one li, as a link, or as plain text when it is active or has no
 * Href. Both pass unmatched attributes through to their list element.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.VRC.OSCLink.Razor.Extensions;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Breadcrumbs;

/// <summary>
/// A Bootstrap breadcrumb trail; its content is <see cref="Breadcrumb"/>s or <c>li.breadcrumb-item</c>s.
/// </summary>
public class Breadcrumbs : ComponentBase
{
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? NavClass { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match nodes between renders, and
    /// each must stay constant for its call site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", NavClass);
        builder.AddAttribute(2, "aria-label", "breadcrumb");
        builder.OpenElement(3, "ol");
        // Captured attributes go on the ol, not the nav, so NavClass is the only way to style the
        // nav.
        builder.AddMultipleAttributes(4, AdditionalAttributes!);
        // Added after the captured attributes so that this class value takes precedence over a
        // captured one. Class builds it from the captured attributes, breadcrumb and the Class
        // parameter.
        builder.AddAttribute(5, "class", AdditionalAttributes.Class("breadcrumb", Class ?? ""));
        builder.AddContent(6, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}

/// <summary>
/// One entry of <see cref="Breadcrumbs"/>: a link to <see cref="Href"/>, or plain text while it is
/// the active entry.
/// </summary>
public class Breadcrumb : ComponentBase
{
    [Parameter] public string? Href { get; set; }
    [Parameter] public bool? Active { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null Active counts as not active.
        var active = Active == true;
        builder.OpenElement(0, "li");
        builder.AddMultipleAttributes(1, AdditionalAttributes!);
        builder.AddAttribute(2, "class", AdditionalAttributes.Class("breadcrumb-item", active ? "active" : ""));
        if (active)
            builder.AddAttribute(3, "aria-current", "page");
        // Active wins over Href: an active entry is never a link, even when Href is set.
        if (active || Href is null)
        {
            builder.AddContent(4, ChildContent);
        }
        else
        {
            builder.OpenElement(5, "a");
            builder.AddAttribute(6, "href", Href);
            builder.AddContent(7, ChildContent);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
