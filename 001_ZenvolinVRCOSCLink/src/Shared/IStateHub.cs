namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Available methods for the Client to call.
/// </summary>
public interface IStateHub
{
    /// <summary>
    /// Create a new session.
    /// </summary>
    /// <returns>Returns the new session id</returns>
    Task<string> CreateSession();
    
    /// <summary>
    /// Join a session.
    /// </summary>
    /// <param name="sessionId">The session id to use when joining.</param>
    Task<StateHubReturnCode> JoinSession(string sessionId);
    
    /// <summary>
    /// Leave a previously joined session.
    /// </summary>
    Task LeaveSession();

    /// <summary>
    /// Updates the state value of a property.
    /// </summary>
    Task UpdateStateProperty(StatePropertyUpdateModel model);

    /// <summary>
    /// Updates the state value of multiple properties.
    /// </summary>
    Task UpdateStateProperties(IReadOnlyList<StatePropertyUpdateModel> models);
}

/// <summary>
/// Available methods for the Server to call.
/// </summary>
public interface IStateHubClient
{
    /// <summary>
    /// Called when the state has been updated (Joined/Left session)
    /// </summary>
    /// <param name="destroyed">The session was destroyed, meaning any state has been cleaned up.</param>
    Task OnStateUpdated(bool destroyed);
    /// <summary>
    /// Carries no data, so receivers must obtain the new menu separately.
    /// </summary>
    Task OnMenuUpdated();
    /// <summary>
    /// Server-side counterparts of UpdateStateProperty and UpdateStateProperties; DeserializeValue
    /// turns Value into typed objects.
    /// </summary>
    Task OnStatePropertyUpdated(StatePropertyUpdateModel model);
    Task OnStatePropertiesUpdated(IReadOnlyList<StatePropertyUpdateModel> models);
}
