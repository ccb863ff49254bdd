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
