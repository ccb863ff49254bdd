/*
 * Renders the header bar with a menu button, the brand label and two named section outlets,
 * header-before and header-after, that other components can fill. After the value is loaded on the
 * first render, the menu button toggles the nav-collapsed flag in local storage under the same key
 * that Sidebar reads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.Razor.Services;
using System;
using System.Threading.Tasks;
using static Zenvolin.VRC.OSCLink.Razor.Services.StorageValueExtensions;

namespace Zenvolin.VRC.OSCLink.Razor.Layout;

public class TopRow : ComponentBase
{
    [Inject]
    private LocalStorage Storage { get; set; } = null!;

    /// <summary>
    /// Stays null until OnAfterRenderAsync loads it on the first render.
    /// </summary>
    StorageValue<bool> navCollapsed;
    
    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Uses Sidebar.KeyCollapsed so both components work on one stored flag.
            navCollapsed = await Storage.Value(Sidebar.KeyCollapsed, false);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "p-1 gap-2");
        builder.AddAttribute(2, "b-7pwt7akznl");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "text-white fw-bold d-flex align-items-center gap-3");
        builder.AddAttribute(5, "b-7pwt7akznl");

        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "btn btn-outline-light navbar-toggle");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
            // The handler is an EventCallback on this component, so Blazor re-renders TopRow once
            // Toggle's task completes.
            await navCollapsed.Toggle();
        }));
        builder.AddAttribute(10, "b-7pwt7akznl");
        builder.AddMarkupContent(11, "<i class=\"oi oi-menu\" b-7pwt7akznl></i>");
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n        ");
        builder.AddMarkupContent(13, "<span class=\"navbar-brand\" b-7pwt7akznl>OSCLink</span>");
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n\r\n    ");

        // The flex-fill div between the two outlets pushes header-after content to the far end of
        // the header.
        builder.OpenComponent<SectionOutlet>(15);
        builder.AddComponentParameter(16, nameof(SectionOutlet.SectionName), "header-before");
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\r\n    <div class=\"flex-fill\" b-7pwt7akznl></div>\r\n    ");
        builder.OpenComponent<SectionOutlet>(18);
        builder.AddComponentParameter(19, nameof(SectionOutlet.SectionName), "header-after");
        builder.CloseComponent();

        builder.CloseElement();
    }
}
