/*
 * Renders the root page with two tabs, Session and Debug, and keeps the selected tab name in the
 * tab field. The render tree binds tab both to a query parameter helper and to TabManager, so a
 * change from either side writes tab and re-renders the page. After the first render, the page
 * passes tabId to SessionStorage.Value, keeps the StorageValue it returns, and redraws.
 */
namespace Zenvolin.VRC.OSCLink.Razor.Pages
{
    [global::Microsoft.AspNetCore.Components.Route("/")]
    public class Home : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        [global::Microsoft.AspNetCore.Components.Inject]
        private global::Zenvolin.VRC.OSCLink.Razor.Services.SessionStorage Storage { get; set; }

        /// <summary>
        /// Selected tab name. It is null until a binding writes it, and both bindings read it on
        /// every render.
        /// </summary>
        private string tab;

        /// <summary>
        /// Starts with the key state_view_tab and a null value, and is replaced by the instance
        /// that Storage.Value returns after the first render.
        /// </summary>
        private global::Zenvolin.VRC.OSCLink.Razor.Services.StorageValue<string> tabId = new ("state_view_tab", null);

        protected override async global::System.Threading.Tasks.Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render loads from storage. StateHasChanged below triggers another
            // render, and without this guard every render would await storage and request yet
            // another render.
            if (firstRender) {
                // The callback goes through InvokeAsync, so a re-render requested from outside the
                // renderer's dispatcher still runs on it.
                tabId = await Storage.Value(tabId, _ => {
                    InvokeAsync(StateHasChanged);
                });
                StateHasChanged();
            }
        }

        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Sequence numbers are fixed constants so that Blazor's diff can match frames between
            // renders. The value is tab, together with a callback that writes tab back and an
            // expression naming it.
            global::__Blazor.Zenvolin.VRC.OSCLink.Razor.Pages.Home.TypeInference.CreateQueryParam_0<string>(__builder, 0,
                1, tab,
                2, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, __value => tab = __value),
                3, () => tab);
            __builder.AddMarkupContent(4, "\r\n");

            __builder.OpenComponent<global::Zenvolin.VRC.OSCLink.Razor.Components.Tabs.TabManager>(5);
            __builder.AddComponentParameter(6, "Tab", tab);
            // The callback's receiver is this page, so after TabChanged writes tab the page
            // re-renders and both bindings receive the new name.
            __builder.AddComponentParameter(7, "TabChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, __value => tab = __value));
            __builder.AddAttribute(8, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)(__tabs => {
                __tabs.OpenComponent<global::Zenvolin.VRC.OSCLink.Razor.Components.Tabs.Tab>(9);
                __tabs.AddComponentParameter(10, "Name", "Session");
                __tabs.AddAttribute(11, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)(__content => {
                    __content.OpenElement(12, "div");
                    __content.AddAttribute(13, "class", "d-flex flex-column flex-grow-1 gap-4 p-3");
                    __content.OpenComponent<global::Zenvolin.VRC.OSCLink.Razor.Components.Sessions.SessionConnector>(14);
                    __content.CloseComponent();
                    __content.AddMarkupContent(15, "\r\n            ");
                    __content.OpenComponent<global::Zenvolin.VRC.OSCLink.Razor.Components.Menus.MenuViewManager>(16);
                    __content.CloseComponent();
                    __content.CloseElement();
                }));
                __tabs.CloseComponent();
                __tabs.AddMarkupContent(17, "\r\n\r\n    ");

                __tabs.OpenComponent<global::Zenvolin.VRC.OSCLink.Razor.Components.Tabs.Tab>(18);
                __tabs.AddComponentParameter(19, "Name", "Debug");
                __tabs.AddAttribute(20, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)(__content => {
                    __content.OpenElement(21, "div");
                    __content.AddAttribute(22, "class", "p-3");
                    __content.OpenComponent<global::Zenvolin.VRC.OSCLink.Razor.Components.Sessions.StateDebugView>(23);
                    __content.CloseComponent();
                    __content.CloseElement();
                }));
                __tabs.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }
}
