namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Defines methods specific to a server hub.
/// </summary>
public interface IStateHub
{
    /// <summary>
    /// Returns the id that others pass to JoinSession.
    /// </summary>
    Task<string> CreateSession();
    Task<StateHubReturnCode> JoinSession(string sessionId);
    Task LeaveSession();
    Task UpdateStateProperty(StatePropertyUpdateModel model);
    /// <summary>
    /// Sends several updates in one call, matching OnStatePropertiesUpdated on the client.
    /// </summary>
    Task UpdateStateProperties(IReadOnlyList<StatePropertyUpdateModel> models);
}
