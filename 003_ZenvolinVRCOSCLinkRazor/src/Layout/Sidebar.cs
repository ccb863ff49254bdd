/*
 * Renders the collapsible navigation sidebar and keeps two persisted settings, the collapsed flag
 * and the colour theme, in step with local storage and the browser. On the first render it loads
 * both StorageValue fields through LocalStorage and registers callbacks that collapse the nav
 * element through JS and reapply the theme. It then applies the loaded theme once. Navigation
 * events trigger re-renders so NavLinkCss can move the active class, and Dispose removes that
 * handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.Razor.Components;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;
using Zenvolin.VRC.OSCLink.Shared;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using static Zenvolin.VRC.OSCLink.Razor.Services.StorageExtensions;

namespace Zenvolin.VRC.OSCLink.Razor.Layout;

public class Sidebar : ComponentBase, IDisposable
{
    /// <summary>
    /// Defaults to true, so the sidebar is collapsed until the stored value is loaded after the
    /// first render; TopRow reaches the same entry through KeyCollapsed.
    /// </summary>
    StorageValue<bool> collapsed = new StorageValue<bool>(KeyCollapsed, true);
    StorageValue<Theme> _theme = new StorageValue<Theme>("theme", Theme.Dark);

    string ThemeIcon => _theme.Value.IconClass;
    string ThemeColorClass => _theme.Value.ColorClass;
    
    public const string KeyCollapsed = "nav_collapsed";

    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    [Inject]
    private LocalStorage Storage { get; set; } = null!;

    [Inject]
    private JsHelpers Js { get; set; } = null!;

    private ElementReference foldout;
    /// <summary>
    /// Marks a link active only when href equals the current URI's AbsolutePath exactly, so query
    /// and fragment are ignored: with Nav.Uri ending in /test?x=1 the path is /test, and "/"
    /// matches only the root.
    /// </summary>
    private string NavLinkCss(string href)
    {
        var uri = new Uri(Nav.Uri).AbsolutePath;
        return href == uri ? "nav-item nav-link text-white active" : "nav-item nav-link text-white";
    }
    
    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading waits until after the first render because the foldout ElementReference is only
        // set once the nav element exists, and JS interop is not available during prerendering.
        if (firstRender)
        {
            // The change callback goes through InvokeAsync so the JS collapse call runs on the
            // component's dispatcher.
            collapsed = await Storage.Value(collapsed, value => InvokeAsync(async () =>
            {
                await foldout.CustomCollapse(Js, value);
            }));

            _theme = await Storage.Value(_theme, _ => InvokeAsync(OnThemeChanged));
            // Applies the loaded theme straight away rather than waiting for the callback to run
            // for the initial value.
            await OnThemeChanged();
        }
    }

    private void SwitchTheme()
    {
        // Only assigns the opposite theme; the JS update and re-render belong to OnThemeChanged,
        // which is registered as the storage callback.
        _theme.Value = _theme.Value.Opposite;
    }

    private async Task OnThemeChanged()
    {
        var theme = _theme.Value;
        await Js.ChangeTheme((string)theme);
        // Re-renders so the button's icon and colour classes follow the new theme.
        StateHasChanged();
    }

    protected override void OnInitialized()
    {
        // Without this subscription the active link class would not update on client-side
        // navigation, because no parameter of this component changes.
        Nav.LocationChanged += NavOnLocationChanged;
    }

    private void NavOnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        StateHasChanged();
    }

    public void Dispose()
    {
        // Unsubscribes so the NavigationManager, which outlives this component, stops calling
        // StateHasChanged on a disposed instance.
        Nav.LocationChanged -= NavOnLocationChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "nav-sidebar " + (collapsed.Value ? "hide" : "show") + " float-left");
        // Captures the nav element for CustomCollapse; the field is only valid after this render
        // completes.
        builder.AddElementReferenceCapture(2, value => foldout = value);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "nav nav-pills flex-column h-100 gap-2");

        builder.OpenComponent<SectionOutlet>(5);
        builder.AddComponentParameter(6, nameof(SectionOutlet.SectionName), "nav-before");
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n\r\n        ");

        builder.OpenElement(8, "a");
        builder.AddAttribute(9, "class", NavLinkCss("/"));
        builder.AddAttribute(10, "href", "/");
        builder.AddMarkupContent(11, "<i class=\"bi bi-globe2\" aria-hidden=\"true\"></i>\r\n            ");
        builder.AddMarkupContent(12, "<span class=\"nav-text\">Connect</span>");
        builder.CloseElement();
        builder.AddMarkupContent(13, "\r\n\r\n        ");

        builder.OpenComponent<SectionOutlet>(14);
        builder.AddComponentParameter(15, nameof(SectionOutlet.SectionName), "nav-after");
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\r\n        \r\n        ");

        builder.OpenComponent<Components.Environment>(17);
        builder.AddComponentParameter(18, "Include", "Development");
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(env =>
        {
            env.OpenComponent<NavLink2>(20);
            env.AddComponentParameter(21, "class", "nav-item nav-link text-white");
            env.AddComponentParameter(22, "Match", NavLinkMatch.All);
            env.AddComponentParameter(23, "href", "test");
            env.AddAttribute(24, "ChildContent", (RenderFragment)(link =>
            {
                link.AddMarkupContent(25, "<i class=\"bi bi-beaker\" aria-hidden=\"true\"></i>\r\n                ");
                link.AddMarkupContent(26, "<span class=\"nav-text\">Tests</span>");
            }));
            env.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(27, "\r\n\r\n        <div class=\"flex-grow-1\"></div>\r\n\r\n        ");

        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "class", "nav-item nav-link text-white");
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SwitchTheme));
        builder.OpenElement(31, "i");
        builder.AddAttribute(32, "class", ThemeIcon + " " + ThemeColorClass);
        builder.AddAttribute(33, "aria-hidden", "true");
        builder.CloseElement();
        builder.AddMarkupContent(34, "\r\n            ");
        builder.AddMarkupContent(35, "<span class=\"nav-text\">Change theme</span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
