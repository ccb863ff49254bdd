using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Unity;

namespace StateServer;

public class Session(string id, string ownerConnectionId)
{
    public string Id { get; } = id;
    public string OwnerConnectionId { get; } = ownerConnectionId;
    public StateModel State { get; set; } = new();
    public MenuDescriptor? Menu { get; set; }
    public string? AvatarId { get; set; }
    public bool HasMenu { get; set; }
}

/// <summary>
/// The sessions, and the session each connection is in.
/// </summary>
public class Sessions
{
    private readonly ConcurrentDictionary<string, Session> _sessions = new();
    private readonly ConcurrentDictionary<string, string> _connections = new();

    public Session? Find(string id) => _sessions.GetValueOrDefault(id);

    public Session? OfConnection(string connectionId)
        => _connections.TryGetValue(connectionId, out var id) ? Find(id) : null;

    public Session Create(string ownerConnectionId)
    {
        var session = new Session(Guid.NewGuid().ToString("N"), ownerConnectionId);
        _sessions[session.Id] = session;
        _connections[ownerConnectionId] = session.Id;
        return session;
    }

    public void Join(Session session, string connectionId) => _connections[connectionId] = session.Id;

    /// <summary>
    /// The connection leaves its session; when it owned it, the session ends, and its members are
    /// returned to be told.
    /// </summary>
    public (Session? Session, bool Ended) Leave(string connectionId)
    {
        if (!_connections.TryRemove(connectionId, out var id) || Find(id) is not { } session)
            return (null, false);
        if (session.OwnerConnectionId != connectionId)
            return (session, false);

        _sessions.TryRemove(id, out _);
        foreach (var member in _connections.Where(x => x.Value == id).ToList())
            _connections.TryRemove(member);
        return (session, true);
    }
}

/// <summary>
/// The state hub: the owner creates a session, others join it; property updates go to the other
/// members of the session, never back to their sender.
/// </summary>
public class StateHub(Sessions sessions, ILogger<StateHub> logger) : Hub<IStateHubClient>, IStateHub
{
    public async Task<string> CreateSession()
    {
        await LeaveSession();
        var session = sessions.Create(Context.ConnectionId);
        await Groups.AddToGroupAsync(Context.ConnectionId, session.Id);
        logger.LogInformation("Session {session} created", session.Id);
        return session.Id;
    }

    public async Task<StateHubReturnCode> JoinSession(string sessionId)
    {
        if (sessions.Find(sessionId) is not { } session)
            return StateHubReturnCode.SessionNotFound;

        await LeaveSession();
        sessions.Join(session, Context.ConnectionId);
        await Groups.AddToGroupAsync(Context.ConnectionId, session.Id);
        return StateHubReturnCode.Ok;
    }

    public async Task LeaveSession()
    {
        var (session, ended) = sessions.Leave(Context.ConnectionId);
        if (session is null)
            return;

        await Groups.RemoveFromGroupAsync(Context.ConnectionId, session.Id);
        if (ended)
        {
            logger.LogInformation("Session {session} ended", session.Id);
            await Clients.Group(session.Id).OnStateUpdated(true);
        }
    }

    public Task UpdateStateProperty(StatePropertyUpdateModel model) => UpdateStateProperties([model]);

    public async Task UpdateStateProperties(IReadOnlyList<StatePropertyUpdateModel> models)
    {
        if (sessions.OfConnection(Context.ConnectionId) is not { } session)
            return;

        lock (session)
        {
            foreach (var model in models)
            {
                model.Value = model.DeserializeValue();
                session.State.ApplyPropertyUpdate(model);
            }
        }
        await Clients.OthersInGroup(session.Id).OnStatePropertiesUpdated(models);
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        await LeaveSession();
        await base.OnDisconnectedAsync(exception);
    }

    /// <summary>
    /// Tells a session's members about changes made over REST.
    /// </summary>
    public class Notifier(IHubContext<StateHub, IStateHubClient> hub)
    {
        public IStateHubClient Group(Session session, bool exceptOwner)
            => exceptOwner ? hub.Clients.GroupExcept(session.Id, session.OwnerConnectionId) : hub.Clients.Group(session.Id);
    }
}
