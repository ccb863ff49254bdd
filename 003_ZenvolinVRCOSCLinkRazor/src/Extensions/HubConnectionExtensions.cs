/*
 * Binds the shared state hub contracts to a SignalR HubConnection by hand. ClientRegistration
 * subscribes a client object's methods to incoming hub messages and returns one disposable that
 * removes them all. ServerProxy returns an IStateHub whose calls become InvokeAsync requests named
 * after each method. Only IStateHubClient and IStateHub are accepted; any other type argument
 * throws ArgumentException.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

internal static class HubConnectionExtensions
{
    [HubClientProxy]
    public static IDisposable ClientRegistration<T>(
        this HubConnection connection,
        T provider)
    {
        if (provider is null)
            throw new ArgumentNullException(nameof(provider));

        // The test is on T, not on the runtime type of provider, so a provider whose inferred T is
        // its concrete class is rejected. The cast goes through object because an unconstrained T
        // cannot convert to the interface directly.
        if (typeof(T) == typeof(IStateHubClient))
            return new CallbackProviderRegistration(
                RegisterZenvolinVRCOSCLinkSharedIStateHubClient(
                    connection,
                    (IStateHubClient)(object)provider));

        throw new ArgumentException(nameof(T));
    }

    [HubServerProxy]
    public static T ServerProxy<T>(
        this HubConnection connection)
    {
        if (typeof(T) == typeof(IStateHub))
            return (T)(object)new GeneratedIStateHub(connection);

        throw new ArgumentException(nameof(T));
    }

    private sealed class CallbackProviderRegistration : IDisposable
    {
        private IDisposable[]? registrations;

        public CallbackProviderRegistration(
            params IDisposable[] registrations)
        {
            this.registrations = registrations;
        }

        /// <summary>
        /// Disposes every registration even when some throw, then reports all failures together as
        /// one AggregateException. Clearing the array makes a second Dispose a no-op.
        /// </summary>
        public void Dispose()
        {
            if (registrations is null)
                return;

            List<Exception>? exceptions = null;
            foreach (var registration in registrations)
            {
                try
                {
                    registration.Dispose();
                }
                catch (Exception ex)
                {
                    if (exceptions is null)
                        exceptions = [];
                    exceptions.Add(ex);
                }
            }

            registrations = null;

            if (exceptions != null)
                throw new AggregateException(exceptions);
        }
    }

    /// <summary>
    /// Each handler is registered under the client method's own name, so the server must send
    /// messages with exactly these names and argument shapes. For example, an
    /// OnStatePropertyUpdated message carrying one StatePropertyUpdateModel reaches
    /// provider.OnStatePropertyUpdated.
    /// </summary>
    private static IDisposable[] RegisterZenvolinVRCOSCLinkSharedIStateHubClient(
        HubConnection connection,
        IStateHubClient provider) => [
            connection.On<bool>(
                nameof(IStateHubClient.OnStateUpdated),
                destroyed => provider.OnStateUpdated(destroyed)),
            connection.On(
                nameof(IStateHubClient.OnMenuUpdated),
                () => provider.OnMenuUpdated()),
            connection.On<StatePropertyUpdateModel>(
                nameof(IStateHubClient.OnStatePropertyUpdated),
                model => provider.OnStatePropertyUpdated(model)),
            connection.On<IReadOnlyList<StatePropertyUpdateModel>>(
                nameof(IStateHubClient.OnStatePropertiesUpdated),
                models => provider.OnStatePropertiesUpdated(models))
        ];

    /// <summary>
    /// Each member forwards to connection.InvokeAsync, using its own name as the hub method name
    /// and passing its arguments unchanged. Renaming a member here or on the server therefore
    /// breaks the call.
    /// </summary>
    private sealed class GeneratedIStateHub : IStateHub
    {
        private readonly HubConnection connection;

        internal GeneratedIStateHub(HubConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Completes with the string the server sends back.
        /// </summary>
        public Task<string> CreateSession() =>
            connection.InvokeAsync<string>(
                nameof(CreateSession));

        public Task<StateHubReturnCode> JoinSession(
            string sessionId) =>
            connection.InvokeAsync<StateHubReturnCode>(
                nameof(JoinSession),
                sessionId);

        public Task LeaveSession() =>
            connection.InvokeAsync(
                nameof(LeaveSession));

        public Task UpdateStateProperty(
            StatePropertyUpdateModel model) =>
            connection.InvokeAsync(
                nameof(UpdateStateProperty),
                model);

        public Task UpdateStateProperties(
            IReadOnlyList<StatePropertyUpdateModel> models) =>
            connection.InvokeAsync(
                nameof(UpdateStateProperties),
                models);
    }
}
