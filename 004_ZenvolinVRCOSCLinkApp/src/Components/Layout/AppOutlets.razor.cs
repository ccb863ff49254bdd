/*
 * Fills the layout's "nav-before" and "nav-after" sections with navigation links, and asks the
 * injected updater for a new version when the component initializes. "nav-before" holds the OSC
 * link, with an update link ahead of it whenever the updater reports an available update.
 * "nav-after" holds the Presets and Logs links. Each link is built by one shared helper.
 */
using Zenvolin.VRC.OSCLink.App.Services.Updates;
using Zenvolin.VRC.OSCLink.Razor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Sections;
using System.Threading.Tasks;


namespace Zenvolin.VRC.OSCLink.App.Components.Layout;

public class AppOutlets : ComponentBase
{
    [Inject]
    AutoUpdater Updater { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionName", "nav-before");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(before =>
        {
            // GetValueOrDefault treats a null result as false, so the update link stays hidden
            // until the updater has reported true.
            if (Updater.UpdateAvailable.GetValueOrDefault())
            {
                AddNavLink(before, 0, "update", NavLinkMatch.All, "oi-star", "New version is available!");
            }
            AddNavLink(before, 1, "osc", NavLinkMatch.All, "oi-power-standby", "OSC");
        }));
        builder.CloseComponent();

        builder.OpenComponent<SectionContent>(3);
        builder.AddComponentParameter(4, "SectionName", "nav-after");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(after =>
        {
            AddNavLink(after, 0, "presets", NavLinkMatch.Prefix, "oi-book", "Presets");
            AddNavLink(after, 1, "logs", NavLinkMatch.All, "oi-excerpt", "Logs");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each link sits in its own region, so the fixed sequence numbers 0 to 4 inside can repeat on
    /// every call. The caller's sequence keeps links in one fragment apart, for example "update" at
    /// 0 and "osc" at 1.
    /// </summary>
    static void AddNavLink(RenderTreeBuilder builder, int sequence, string href, NavLinkMatch match, string icon, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<NavLink2>(0);
        builder.AddComponentParameter(1, "class", "nav-item nav-link text-white");
        builder.AddComponentParameter(2, "Match", match);
        builder.AddComponentParameter(3, "href", href);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(0, $"<i class=\"oi {icon}\" aria-hidden=\"true\"></i>");
            content.AddMarkupContent(1, $"<span class=\"nav-text\">{text}</span>");
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// If the check does not finish at once, ComponentBase renders once without its result and
    /// again after the awaited task completes, so the update link can appear on the second render.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await Updater.CheckAsync();
    }
}
