/*
 * Keeps a local copy of a shared session state in sync with a SignalR hub and a state API.
 * InitializeAsync must complete before the hub-facing methods are used. It builds the connection,
 * the server proxy, the client callback registration and the 50 ms batcher for outgoing property
 * updates. Local changes are applied to Session.State and raised through StatePropertyUpdated or
 * StateUpdated before being sent. Incoming hub callbacks either refetch state and menu from the
 * API or apply property updates in place. A non-null Session means joined, and SessionOwner
 * decides which incoming updates are ignored.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.Utilities;
using Zenvolin.Utilities.Formatting;
using Zenvolin.Utilities.Jobs;
using Zenvolin.VRC.OSCLink.Api;
using Zenvolin.VRC.OSCLink.Razor.Extensions;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

[Scoped]
public sealed class StateHubClient : IStateHubClient, IAsyncDisposable, IStateHub
{
    private readonly ILogger<StateHubClient> logger;
    private readonly IOptionsSnapshot<ServerConfiguration> serverConfig;
    private readonly StateApiClient stateApi;
    
    private readonly Lock _initializeSyncRoot = new();
    /// <summary>
    /// volatile so that the unlocked first check in InitializeAsync sees a task published by
    /// another thread.
    /// </summary>
    private volatile Task _initializeTask;
    
    private HubConnection connection;
    private IStateHub hub;
    private BatchingCoroutine<StatePropertyUpdateModel> oscPropertyUpdated;
    public StateHubClient(ILogger<StateHubClient> logger, IOptionsSnapshot<ServerConfiguration> serverConfig, StateApiClient stateApi)
    {
        this.logger = logger;
        this.serverConfig = serverConfig;
        this.stateApi = stateApi;

        Menu = new AsyncObservable<MenuDescriptor>();
    }

    [MemberNotNullWhen(true, nameof(Session))]
    public bool Joined => Session != null;
    public bool SessionOwner { get; private set; }
    public SessionModel Session { get; private set; }
    public AsyncObservable<MenuDescriptor> Menu { get; }
    public event Action<StateModel> StateUpdated;
    public event Action<StatePropertyUpdateModel, StatePropertyUpdateType> StatePropertyUpdated;


    /// <summary>
    /// Double-checked locking: the fast path returns the stored task without locking, while the
    /// lock makes concurrent first callers share one InitializeAsync_Inner run. The first caller's
    /// token is the one used, and a failed initialization task is handed back to every later
    /// caller.
    /// </summary>
    public Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        if(_initializeTask != null)
            return _initializeTask;
        using (_initializeSyncRoot.EnterScope())
        {
            if(_initializeTask != null)
                return _initializeTask;

            return _initializeTask = InitializeAsync_Inner(cancellationToken);
        }
    }

    private async Task InitializeAsync_Inner(CancellationToken cancellationToken)
    {
        // This method is now guaranteed to only ever execute once per instance
        oscPropertyUpdated = new BatchingCoroutine<StatePropertyUpdateModel>(OnOscPropertyUpdated_Batch)
        {
            Timeout = TimeSpan.FromMilliseconds(50),
        };

        // No separator is added before "api/states/hub", so ServerAddress must end with a slash.
        connection = new HubConnectionBuilder()
            .WithAutomaticReconnect()
            .WithStatefulReconnect()
            .WithUrl(serverConfig.Value.ServerAddress + "api/states/hub")
            .Build();

        hub = connection.ServerProxy<IStateHub>();

        // Registers this instance for the IStateHubClient callbacks, which can arrive once
        // StartAsync completes.
        connection.ClientRegistration<IStateHubClient>(this);

        await connection.StartAsync(cancellationToken);

        Menu.Changed += (_, args) => ValidateMenu(args.Value);
    }

    /// <summary>
    /// Collects each non-null sub-parameter whose ParameterToAddress result is not a key of the
    /// session's properties, then logs them all in one warning. The set named duplicates holds
    /// these unmatched parameters. A null menu or an unjoined client skips the check.
    /// </summary>
    private void ValidateMenu(MenuDescriptor menu)
    {
        if (menu == null)
            return;
        
        if (!Joined)
            return;

        var properties = Session.State.Properties.Keys.ToHashSet();
        var duplicates = new HashSet<string>();
        
        foreach (var submenu in menu.Menus)
        {
            foreach (var control in submenu.Controls.EmptyIfNull())
            {
                var subParameters = control.SubParameters.EmptyIfNull().WhereNotNull();
                foreach (var param in subParameters)
                {
                    var key = param.ParameterToAddress();
                    if (!properties.Contains(key))
                        duplicates.Add(param);
                }
            }
        }

        if (duplicates.Count > 0)
        {
            logger.LogWarning("Invalid menu properties detected: {props}",
                duplicates.Join(", "));
        }
    }

    public async Task UpdateStateAsync(StateUpdateModel state, CancellationToken cancellationToken = default)
    {
        // State is replaced locally and StateUpdated raised before the API call, so listeners see
        // the new state even if that call fails.
        ThrowIfNotJoined();
        Session.State = state.State;
        StateUpdated?.Invoke(state.State);

        await stateApi.UpdateStateAsync(Session.Id, state, cancellationToken);
    }

    /// <summary>
    /// The creator becomes owner with an empty state; as owner it ignores OnStateUpdated and
    /// read-only property broadcasts.
    /// </summary>
    public async Task<string> CreateSession()
    {
        var sessionId = await hub.CreateSession();

        SessionOwner = true;
        Session = new SessionModel
        {
            Id = sessionId,
            State = new()
        };

        StateUpdated?.Invoke(Session.State);

        return Session.Id;
    }

    /// <summary>
    /// On a failed join the hub's return code is returned and Session is left unchanged. The state
    /// is awaited before Session is set, but the menu is fetched in the background and assigned
    /// when it arrives.
    /// </summary>
    public async Task<StateHubReturnCode> JoinSession(string sessionId)
    {
        var result = await hub.JoinSession(sessionId);
        if (!result.Success)
            return result;

        this.Session = new SessionModel
        {
            Id = sessionId,
            State = await stateApi.GetStateAsync(sessionId)
        };

        // We don't need to wait for this to complete, we can just continue in the background
        _ = stateApi.GetMenuAsync(sessionId).ContinueWith(t => Menu.Value = t.Result);

        StateUpdated?.Invoke(Session.State);

        return result;
    }

    /// <summary>
    /// Session and menu are cleared before the hub call, so Joined is already false while it runs;
    /// listeners get StateUpdated with null.
    /// </summary>
    public async Task LeaveSession()
    {
        SessionOwner = false;
        Session = null;

        Menu.Clear();

        await hub.LeaveSession();

        StateUpdated?.Invoke(null);
    }

    /// <summary>
    /// Applies the update locally and raises StatePropertyUpdated, then queues it on the batcher
    /// and awaits the batcher.
    /// </summary>
    public async Task UpdateStateProperty(StatePropertyUpdateModel model)
    {
        if (!Joined)
            return;

        var updateType = Session.State.ApplyPropertyUpdate(model);
        StatePropertyUpdated?.Invoke(model, updateType);

        oscPropertyUpdated.Push(model);
        await oscPropertyUpdated;
    }

    public async Task UpdateStateProperties(IReadOnlyList<StatePropertyUpdateModel> models)
    {
        if (!Joined)
            return;

        foreach (var model in models)
        {
            var updateType = Session.State.ApplyPropertyUpdate(model);
            StatePropertyUpdated?.Invoke(model, updateType);
        }

        oscPropertyUpdated.Push(models);
        await oscPropertyUpdated;
    }

    /// <summary>
    /// Owners ignore this callback. A destroyed session makes this client leave; otherwise state is
    /// refetched, the menu cleared, and the menu reloaded in the background.
    /// </summary>
    async Task IStateHubClient.OnStateUpdated(bool destroyed)
    {
        if (!Joined)
            return;

        if (SessionOwner)
            return;

        if (destroyed)
        {
            await LeaveSession();
        }
        else
        {
            var state = await stateApi.GetStateAsync(Session.Id);

            Menu.Clear();

            Session.State = state;
            StateUpdated?.Invoke(state);

            // We don't need to wait for this to complete, we can just continue in the background
            _ = stateApi.GetMenuAsync(Session.Id).ContinueWith(t => Menu.Value = t.Result);
        }
    }

    async Task IStateHubClient.OnMenuUpdated()
    {
        if (Session == null)
            return;

        // An owner fetches the menu only while it has none; other members always refetch.
        if (SessionOwner && Menu.Value != null)
            return;

        Menu.Value = await stateApi.GetMenuAsync(Session.Id);
    }

    Task IStateHubClient.OnStatePropertiesUpdated(IReadOnlyList<StatePropertyUpdateModel> models)
    {
        foreach (var model in models)
        {
            OnStatePropertyUpdated(model);
        }
        return Task.CompletedTask;
    }

    Task IStateHubClient.OnStatePropertyUpdated(StatePropertyUpdateModel model)
    {
        OnStatePropertyUpdated(model);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Shared by both property callbacks. The value is deserialized in place on the model before it
    /// is applied, so listeners receive the deserialized value.
    /// </summary>
    private void OnStatePropertyUpdated(StatePropertyUpdateModel model)
    {
        // Not joined, ignore
        if (Session == null)
            return;

        // Ignore updates to read-only properties we broadcast ourselves
        if (SessionOwner && !model.Write)
            return;

        // Deserialize the value
        model.Value = model.DeserializeValue();

        // Update our session
        var updateType = Session.State.ApplyPropertyUpdate(model);

        StatePropertyUpdated?.Invoke(model, updateType);
    }

    /// <summary>
    /// Reversing first makes DistinctBy keep the latest update per Path, e.g. [a=1, b=2, a=3]
    /// becomes [a=3, b=2]. Chunks hold at most 250 updates, each chunk is sent by its own hub call,
    /// and cancellation is checked between chunks.
    /// </summary>
    private async Task OnOscPropertyUpdated_Batch(IReadOnlyList<StatePropertyUpdateModel> list, CancellationToken ct)
    {
        var chunks = list.Reverse()
            .DistinctBy(x => x.Path)
            .Chunk(250);

        foreach (var chunk in chunks)
        {
            ct.ThrowIfCancellationRequested();
            await hub.UpdateStateProperties(chunk);
        }
    }

    [MemberNotNull(nameof(Session))]
    private void ThrowIfNotJoined()
    {
        if (Session == null)
            throw new ApplicationException("Not connected to a session");
    }

    /// <summary>
    /// Connection and batcher are null-checked because they exist only after InitializeAsync has
    /// run.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        logger.LogDebug("Disposing");
        Session = null;
        Menu.Dispose();

        var task = connection?.DisposeAsync() ?? ValueTask.CompletedTask;
        await task;

        task = oscPropertyUpdated?.DisposeAsync() ?? ValueTask.CompletedTask;
        await task;
    }
}
