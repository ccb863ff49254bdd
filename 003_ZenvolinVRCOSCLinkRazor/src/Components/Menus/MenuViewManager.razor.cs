/*
 * Sets up the state hub client and supplies a MenuView with a model rebuilt from each menu
 * descriptor it receives. State and menu updates each request a re-render through InvokeAsync,
 * which runs it on the component's dispatcher. Until the client has joined, nothing is rendered.
 * Both handlers are removed on dispose.
 */
#nullable enable

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus
{
    using System;
    using System.Threading.Tasks;

    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;

    using Zenvolin.Utilities;
    using Zenvolin.VRC.OSCLink.Razor.Services;
    using Zenvolin.VRC.OSCLink.Shared;
    using Zenvolin.VRC.OSCLink.Unity;

    /// <summary>
    /// A component that manages a <see cref="MenuView"/>.
    /// </summary>
    public partial class MenuViewManager : ComponentBase, IDisposable
    {
        [Inject]
        private StateHubClient StateClient { get; set; } = null!;

        private MenuViewModel? model;

        /// <inheritdoc/>
        protected override async Task OnInitializedAsync()
        {
            // The client is initialized before the handlers are attached.
            await StateClient.InitializeAsync();

            StateClient.StateUpdated += OnStateChanged;
            StateClient.Menu.SubscribeAndInvoke(OnMenuUpdated);
        }

        private void OnStateChanged(StateModel state)
        {
            _ = InvokeAsync(StateHasChanged);
        }

        private void OnMenuUpdated(object? sender, ValueChangedEventArgs<MenuDescriptor> args)
        {
            // Every menu change builds a fresh model from the assets and the new descriptor,
            // replacing the previous one.
            model = new MenuViewModel(Assets, args.Value);
            _ = InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            StateClient.StateUpdated -= OnStateChanged;
            StateClient.Menu.Changed -= OnMenuUpdated;
        }

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!StateClient.Joined) return;

            var menu = StateClient.Menu;
            // This branch runs when there is no menu value yet or no model has been built.
            if (menu is not { Value: not null } || model is null)
            {
                // An uncompleted menu means loading is still in progress. Otherwise no menu is
                // available.
                if (menu is { IsCompleted: false })
                {
                    builder.AddMarkupContent(0, "<div>Menu is being loaded...</div>");
                }
                else
                {
                    builder.AddMarkupContent(1, "<div>No menu is available</div>");
                }
            }

            // The MenuView is added even after a message, and it renders nothing while the model
            // is null.
            builder.OpenComponent<MenuView>(2);
            builder.AddComponentParameter(3, "Menu", model);
            builder.CloseComponent();
        }
    }
}
