/*
 * Hosts the MenuView for a joined session and supplies its model. Once the state hub client is
 * initialized, each menu change builds a new MenuViewModel and each state update triggers a
 * re-render. Both handlers go through InvokeAsync, because these events may be raised outside the
 * renderer's context. Dispose detaches both handlers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus;

public class MenuViewManager 
    : ComponentBase, IDisposable
{
    [Inject]
    private StateHubClient StateClient { get; set; } = null!;
    private MenuViewModel? model;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!StateClient.Joined)
            return;
        
        // Render a status if the menu is not ready
        switch (StateClient.Menu)
        {
            // The status is chosen in order: none once a menu value exists and a model has been
            // built, a loading note while the menu is not completed, and otherwise a note that no
            // menu exists.
            case { Value: not null } when model is not null:
                break;

            case { IsCompleted: false }:
                builder.AddMarkupContent(0, "<div>Menu is being loaded...</div>");
                break;

            default:
                builder.AddMarkupContent(1, "<div>No menu is available</div>");
                break;
        }

        // Added in every joined case; MenuView itself renders nothing while model is null.
        builder.OpenComponent<MenuView>(2);
        builder.AddComponentParameter(3, nameof(MenuView.Menu), model);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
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
        // Each change replaces the earlier model with one built from the new value.
        model = new MenuViewModel(Assets, args.Value);
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        StateClient.StateUpdated -= OnStateChanged;
        StateClient.Menu.Changed -= OnMenuUpdated;
    }
}
