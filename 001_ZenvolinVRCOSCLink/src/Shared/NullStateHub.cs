namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// A <see cref="IStateHub"/> that does nothing and doesn't connect.
/// </summary>
public sealed class NullStateHub : IStateHub
{
    /// <summary>
    /// The private constructor keeps Instance as the only instance.
    /// </summary>
    private NullStateHub()
    { }

    /// <summary>
    /// Singleton instance.
    /// </summary>
    public static NullStateHub Instance { get; } = new NullStateHub();

    /// <inheritdoc/>
    public Task<string?> CreateSession() => Task.FromResult<string?>("[offline]");

    /// <inheritdoc/>
    public Task<StateHubReturnCode> JoinSession(string sessionId) => Task.FromResult(StateHubReturnCode.Offline);

    /// <inheritdoc/>
    public Task LeaveSession() => Task.CompletedTask;

    /// <inheritdoc/>
    public Task UpdateStateProperty(StatePropertyUpdateModel model) => Task.CompletedTask;

    /// <inheritdoc/>
    public Task UpdateStateProperties(IReadOnlyList<StatePropertyUpdateModel> models) => Task.CompletedTask;
}
