/*
 * Lays out every page: an error banner, an optional TopRow chosen by LayoutOptions, a main element
 * holding the Sidebar and the routed page Body, a toast container, and then whatever
 * SectionsProvider.Draw returns. The tree is built by hand with RenderTreeBuilder, so sequence
 * numbers must stay fixed literals in source order for the diff to match frames between renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Options;
using Zenvolin.VRC.OSCLink.Razor.Services;

namespace Zenvolin.VRC.OSCLink.Razor.Layout;

public class MainLayout : LayoutComponentBase
{
    [Inject]
    IOptionsSnapshot<LayoutOptions> Options { get; set; } = null!;

    [Inject]
    private SectionsProvider SectionProvider { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div id=\"blazor-error-ui\" data-nosnippet b-b4f42t9403>\r\n    An unhandled error has occurred.\r\n    <a href=\".\" class=\"reload\" onclick=\"location.reload()\" b-b4f42t9403>Reload</a>\r\n    <span class=\"dismiss\" b-b4f42t9403>🗙</span></div>");

        // Sequence 1 sits inside a conditional, so the diff sees TopRow appear or disappear rather
        // than later frames shifting.
        if (Options.Value.ShowTopRow)
        {
            builder.OpenComponent<TopRow>(1);
            builder.CloseComponent();
        }

        builder.OpenElement(2, "main");
        builder.AddAttribute(3, "class", "flex-grow-1");
        builder.AddAttribute(4, "b-b4f42t9403");
        builder.OpenComponent<Sidebar>(5);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n    ");
        builder.OpenElement(7, "article");
        builder.AddAttribute(8, "id", "page");
        builder.AddAttribute(9, "b-b4f42t9403");
        builder.AddContent(10, Body);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(11, "\r\n\r\n<div class=\"toast-container position-fixed bottom-0 end-0 p-3\" b-b4f42t9403></div>\r\n\r\n");
        builder.AddContent(12, SectionProvider.Draw());
    }
}
