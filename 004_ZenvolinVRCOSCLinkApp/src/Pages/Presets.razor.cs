/*
 * Shows the presets page as two tabs: the preset list and the preset settings. The selected tab
 * lives in a StorageValue under the key preset_view_tab. The optional integer CategoryId route
 * segment is forwarded to the list view. The first render uses the default tab 0. After it,
 * OnAfterRenderAsync loads the stored value into the field and renders again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.VRC.OSCLink.App.Components.Presets;
using Zenvolin.VRC.OSCLink.Razor.Components.Tabs;
using Zenvolin.VRC.OSCLink.Razor.Services;

namespace Zenvolin.VRC.OSCLink.App.Pages;

/// <summary>
/// The interpolated template expands to "/presets/{CategoryId:int}", so non-numeric segments don't
/// match. Plain /presets leaves CategoryId null.
/// </summary>
[Route("/presets")]
[Route($"/presets/{{{nameof(CategoryId)}:int}}")]
public class Presets : ComponentBase
{
    /* ========================================================================
     * Injections
     */

    [Inject]
    private SessionStorage Storage { get; set; } = null!;

    /* ========================================================================
     * Parameters
     */

    [Parameter]
    public int? CategoryId { get; set; }

    /* ========================================================================
     * Fields
     */

    private StorageValue<int> _tab = new StorageValue<int>("preset_view_tab", 0);

    /* ========================================================================
     * Rendering
     */

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TabManager>(0);
        // This is a two-way binding. TabManager receives the current index, and tab changes are
        // written back through _tab.Value.
        builder.AddComponentParameter(1, "SelectedTab", _tab.Value);
        builder.AddComponentParameter(2, "SelectedTabChanged", EventCallback.Factory.Create<int>(this, value => _tab.Value = value));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<Tab>(4);
            tabs.AddComponentParameter(5, "Name", "Presets");
            tabs.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "page-padded");
                content.OpenComponent<PresetListView>(9);
                // CategoryId is passed as-is, so it is null on the plain /presets route.
                content.AddComponentParameter(10, "CategoryId", CategoryId);
                content.CloseComponent();
                content.CloseElement();
            }));
            tabs.CloseComponent();

            tabs.OpenComponent<Tab>(11);
            tabs.AddComponentParameter(12, "Name", "Settings");
            tabs.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(14, "div");
                content.AddAttribute(15, "class", "page-padded");
                content.OpenComponent<PresetSettingsView>(16);
                content.CloseComponent();
                content.CloseElement();
            }));
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /* ========================================================================
     * Lifecycle methods
     */

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The guard limits loading to one time. Because StateHasChanged triggers
        // OnAfterRenderAsync again, loading on every render would loop.
        if (firstRender)
        {
            // Load active tab from session storage
            _tab = await Storage.Value(_tab, _ =>
            {
                // The callback passed to Storage.Value re-renders through the dispatcher, so it
                // can be invoked outside the render context.
                InvokeAsync(StateHasChanged);
            });

            // This is needed because the first render already drew tab 0. The next pass has
            // firstRender false and doesn't reload.
            StateHasChanged();
        }
    }
}
