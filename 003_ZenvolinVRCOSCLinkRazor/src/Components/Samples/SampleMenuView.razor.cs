/*
 * Fetches a sample menu descriptor from the injected SampleApiClient when the component
 * initializes, wraps it with Assets in a MenuViewModel, and renders a MenuView bound to that
 * model.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.VRC.OSCLink.Razor.Components.Menus;
using Zenvolin.VRC.OSCLink.Unity;
using Zenvolin.VRC.OSCLink.Api;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Samples;

public class SampleMenuView : ComponentBase
{
    [Inject]
    private SampleApiClient Api { get; set; } = null!;

    private MenuDescriptor menu = null!;
    private MenuViewModel model = null!;

    /// <summary>
    /// Blazor renders once while this await is pending, so MenuView first receives a null model.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        menu = await Api.SampleMenuAsync();

        model = new(Assets, menu);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MenuView>(0);
        __builder.AddAttribute(1, "Menu", model);
        __builder.CloseComponent();
    }
}
