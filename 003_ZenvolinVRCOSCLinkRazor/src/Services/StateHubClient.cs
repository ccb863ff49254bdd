/*
 * Client side of a SignalR state hub. It connects to the server, registers itself for hub
 * callbacks, and keeps a local copy of the joined session's state and menu. Local property edits
 * are applied at once, announced through StatePropertyUpdated, then batched and sent to the hub.
 * Incoming callbacks refetch or patch the same local state, and the session owner ignores most of
 * them. InitializeAsync has to run before the session methods, because it creates the connection,
 * the hub proxy and the batcher they use.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.Utilities;
using Zenvolin.Utilities.Jobs;
using Zenvolin.VRC.OSCLink.Api;
using Zenvolin.VRC.OSCLink.Razor.Extensions;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

[Scoped]
public sealed class StateHubClient(
    ILogger<StateHubClient> logger,
    IOptionsSnapshot<ServerConfiguration> serverConfig,
    StateApiClient stateApi
) : IStateHubClient, IAsyncDisposable, IStateHub
{
    /// <summary>
    /// The lock guards creation of _initializeTask. Volatile lets the unlocked fast path see a task
    /// published by another thread.
    /// </summary>
    private readonly Lock _initializeSyncRoot = new();
    private volatile Task? _initializeTask;

    private HubConnection connection;
    private IStateHub hub;

    private BatchingCoroutine<StatePropertyUpdateModel> oscPropertyUpdated;

    /// <summary>
    /// MemberNotNullWhen tells the compiler that Session is non-null whenever Joined is true.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Session))]
    public bool Joined
    {
        [MemberNotNullWhen(true, nameof(Session))]
        get => Session is not null;
    }

    public bool SessionOwner { get; private set; }

    public SessionModel? Session { get; private set; }

    public AsyncObservable<MenuDescriptor?> Menu { get; } =
        new AsyncObservable<MenuDescriptor?>();

    public event Action<StateModel?>? StateUpdated;
    public event Action<StatePropertyUpdateModel, StatePropertyUpdateType>? StatePropertyUpdated;

    public Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // Double-checked: every caller after the first gets the same task, and only the first
        // call's cancellation token is used.
        if (_initializeTask is not null)
        {
            return _initializeTask;
        }

        using var _ = _initializeSyncRoot.EnterScope();

        if (_initializeTask is not null)
        {
            return _initializeTask;
        }

        // The lock stays held while the inner method runs up to its first await.
        return _initializeTask = InitializeAsync_Inner(cancellationToken);
    }

    private async Task InitializeAsync_Inner(CancellationToken cancellationToken)
    {
        // Updates pushed by UpdateStateProperty(ies) collect here and are flushed by
        // OnOscPropertyUpdated_Batch, with a 50 ms Timeout.
        oscPropertyUpdated = new BatchingCoroutine<StatePropertyUpdateModel>(
            OnOscPropertyUpdated_Batch
        )
        {
            Timeout = TimeSpan.FromMilliseconds(50),
        };

        connection = new HubConnectionBuilder()
            .WithAutomaticReconnect()
            .WithStatefulReconnect()
            .WithUrl(serverConfig.Value.ServerAddress + "api/states/hub")
            .Build();

        hub = connection.ServerProxy<IStateHub>();
        connection.ClientRegistration<IStateHubClient>(this);

        try
        {
            await connection.StartAsync(cancellationToken);
        }
        catch
        {
            // A failed start is swallowed, and later hub calls go to NullStateHub.Instance.
            hub = NullStateHub.Instance;
        }

        Menu.Changed += (_, args) => ValidateMenu(args.Value);
    }

    /// <summary>
    /// Only logs. It collects each sub-parameter whose ParameterToAddress is not a key of the
    /// session state, then warns once listing all of them. It does nothing when the menu is null or
    /// no session is joined.
    /// </summary>
    private void ValidateMenu(MenuDescriptor? menu)
    {
        if (menu is null || Joined == false)
        {
            return;
        }

        var properties = Session.State.Properties.Keys.ToHashSet();
        var invalidProperties = new HashSet<string>();

        foreach (var submenu in menu.Menus)
        {
            foreach (var control in submenu.Controls.EmptyIfNull())
            {
                foreach (var subparam in control.SubParameters!.EmptyIfNull().WhereNotNull())
                {
                    var address = subparam.ParameterToAddress();

                    if (!properties.Contains(address))
                    {
                        invalidProperties.Add(subparam);
                    }
                }
            }
        }

        if (invalidProperties.Count > 0)
        {
            logger.LogWarning(
                "Invalid menu properties detected: {props}",
                invalidProperties.Join(", ")
            );
        }
    }

    public async Task UpdateStateAsync(
        StateUpdateModel state,
        CancellationToken cancellationToken = default
    )
    {
        // Throws ApplicationException outside a session. Local state and StateUpdated change
        // before the API call, so listeners already see the new state if that call fails.
        ThrowIfNotJoined();
        Session.State = state.State!;
        StateUpdated?.Invoke(state.State);

        await stateApi.UpdateStateAsync(Session.Id, state, cancellationToken);
    }

    public async Task<string> CreateSession()
    {
        var sessionId = await hub.CreateSession();

        // The creator becomes owner and starts from an empty StateModel.
        SessionOwner = true;
        Session = new SessionModel { Id = sessionId, State = new StateModel() };

        StateUpdated?.Invoke(Session.State);

        return Session.Id;
    }

    public async Task<StateHubReturnCode> JoinSession(string sessionId)
    {
        var code = await hub.JoinSession(sessionId);

        // A failed code is returned with Session left unchanged.
        if (!code.Success)
        {
            return code;
        }

        Session = new SessionModel { Id = sessionId, State = await stateApi.GetStateAsync(sessionId) };

        // The menu loads in the background, so JoinSession returns before Menu.Value is set.
        stateApi
            .GetMenuAsync(sessionId, CancellationToken.None)
            .ContinueWith((t) => Menu.Value = t.Result);

        StateUpdated?.Invoke(Session.State);

        return code;
    }

    public async Task LeaveSession()
    {
        // Local state is cleared before the hub call, so Joined is already false while that call
        // is pending.
        SessionOwner = false;
        Session = null;
        Menu.Clear();

        await hub.LeaveSession();
        StateUpdated?.Invoke(null);
    }

    public async Task UpdateStateProperty(StatePropertyUpdateModel model)
    {
        if (Joined == false)
        {
            return;
        }

        // Applies and announces the update locally first, then queues it and awaits the batcher.
        var result = Session.State.ApplyPropertyUpdate(model);
        StatePropertyUpdated?.Invoke(model, result);

        oscPropertyUpdated.Push(model);

        await oscPropertyUpdated;
    }

    public async Task UpdateStateProperties(
        IReadOnlyList<StatePropertyUpdateModel> models
    )
    {
        if (Joined == false)
        {
            return;
        }

        // Each model is applied and announced on its own, but all of them are pushed to the
        // batcher in one call.
        foreach (var model in models)
        {
            var result = Session.State.ApplyPropertyUpdate(model);
            StatePropertyUpdated?.Invoke(model, result);
        }

        oscPropertyUpdated.Push(models);
        await oscPropertyUpdated;
    }

    #region Client Impl

    async Task IStateHubClient.OnStateUpdated(bool destroyed)
    {
        if (Joined == false)
        {
            return;
        }

        // State-changed notifications never overwrite the owner's state. A destroyed session makes
        // non-owners leave.
        if (SessionOwner)
        {
            return;
        }

        if (destroyed)
        {
            await LeaveSession();
            return;
        }

        // Refetches the whole state and clears the menu, then reloads the menu in the background.
        var state = await stateApi.GetStateAsync(Session.Id);

        Menu.Clear();
        Session.State = state;

        StateUpdated?.Invoke(state);

        stateApi
            .GetMenuAsync(Session.Id, CancellationToken.None)
            .ContinueWith((t) => Menu.Value = t.Result);
    }

    async Task IStateHubClient.OnMenuUpdated()
    {
        if (Session is null)
        {
            return;
        }

        // The owner fetches the menu only when it has none, while others always take the server's
        // copy.
        if (SessionOwner)
        {
            if (Menu.Value is not null)
            {
                return;
            }

            Menu.Value ??= await stateApi.GetMenuAsync(Session.Id, CancellationToken.None);
        }
        else
        {
            Menu.Value = await stateApi.GetMenuAsync(Session.Id, CancellationToken.None);
        }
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

    private void OnStatePropertyUpdated(StatePropertyUpdateModel model)
    {
        // The owner accepts only updates flagged Write. Values arrive serialized and are
        // deserialized before being applied.
        if (Session is null || (SessionOwner && !model.Write))
        {
            return;
        }

        model.Value = model.DeserializeValue();
        var result = Session.State.ApplyPropertyUpdate(model);

        StatePropertyUpdated?.Invoke(model, result);
    }

    #endregion

    private async Task OnOscPropertyUpdated_Batch(
        IReadOnlyList<StatePropertyUpdateModel> list,
        CancellationToken ct
    )
    {
        // Reversing before DistinctBy keeps the latest update for each path: pushes a=1, b=2, a=3
        // send a=3, b=2. Updates go in chunks of 250, so 600 distinct paths take three hub calls
        // (250, 250, 100).
        foreach (
            var subList in list
                .Reverse()
                .DistinctBy(x => x.Path)
                .Chunk(250)
        )
        {
            ct.ThrowIfCancellationRequested();
            await hub.UpdateStateProperties(subList);
        }
    }

    /// <summary>
    /// After this returns, callers can use Session without a null check.
    /// </summary>
    [MemberNotNull(nameof(Session))]
    private void ThrowIfNotJoined()
    {
        if (Session is null)
        {
            throw new ApplicationException("Not connected to a session");
        }
    }

    public async ValueTask DisposeAsync()
    {
        logger.LogDebug("Disposing");

        // The null-conditional awaits cover a client that was never initialized.
        Session = null;
        Menu.Dispose();

        await (connection?.DisposeAsync() ?? ValueTask.CompletedTask);
        await (oscPropertyUpdated?.DisposeAsync() ?? ValueTask.CompletedTask);
    }
}
