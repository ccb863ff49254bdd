namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Defines methods invoked by a client.
/// </summary>
public interface IStateHubClient
{
    /// <summary>
    /// Respond to invokations from the server.
    /// </summary>
    Task OnStateUpdated(bool destroyed);
    /// <summary>
    /// Signals that the menu has changed; it carries no data, so clients fetch it themselves.
    /// </summary>
    Task OnMenuUpdated();
    
    /// <summary>
    /// Single and batched updates arrive on separate callbacks, so clients handle both.
    /// </summary>
    Task OnStatePropertyUpdated(StatePropertyUpdateModel model);
    Task OnStatePropertiesUpdated(IReadOnlyList<StatePropertyUpdateModel> models);
}
