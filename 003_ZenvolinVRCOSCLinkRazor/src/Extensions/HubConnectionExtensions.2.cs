using Microsoft.AspNetCore.SignalR.Client;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

/// <summary>
/// Proxy helpers for the state hub that map typed interfaces onto string-named hub methods.
/// </summary>
internal static class HubConnectionExtensions
{
    /// <summary>
    /// Registers callbacks on the client to be invoked when invocations come from the server.
    /// </summary>
    /// <typeparam name="T">The type of the service to register</typeparam>
    /// <param name="connection">The <see cref="HubConnection"/> to register the callbacks in.</param>
    /// <param name="provider">A service containing callbacks to register.</param>
    /// <returns>An <see cref="IDisposable"/> that can be used to unregister the provider.</returns>
    [HubClientProxy]
    public static IDisposable ClientRegistration<T>(this HubConnection connection, T provider)
    {
        if (provider is null)
        {
            throw new ArgumentNullException(nameof(provider));
        }
        // Only IStateHubClient is supported; any other T throws, so a new client interface needs
        // its own branch here.
        if (typeof(T) == typeof(OSCLink.Shared.IStateHubClient))
        {
            return new CallbackProviderRegistration(RegisterZenvolinVRCOSCLinkSharedIStateHubClient(connection,
                    (OSCLink.Shared.IStateHubClient)(object)provider));
        }
        else
        {
            throw new ArgumentException(nameof(T));
        }
    }
    /// <summary>
    /// Creates a proxy for invoking hub methods on the server.
    /// </summary>
    /// <typeparam name="T">The hub interface describing the hub methods to invoke on the server.</typeparam>
    /// <param name="connection">The <see cref="HubConnection"/> to use for invocations.</param>
    /// <returns>A proxy which implements <typeparamref name="T"/> by invoking the corresponding methods on the server.</returns>
    [HubServerProxy]
    public static T ServerProxy<T>(this HubConnection connection)
    {
        if (typeof(T) == typeof(IStateHub))
        {
            return (T)(object)new GeneratedIStateHub(connection);
        }
        else
        {
            throw new ArgumentException(nameof(T));
        }
    }
    /// <summary>
    /// Groups the handler subscriptions so one Dispose removes them all.
    /// </summary>
    private sealed class CallbackProviderRegistration : IDisposable
    {
        private IDisposable[]? registrations;

        public CallbackProviderRegistration(params IDisposable[] registrations)
        {
            this.registrations = registrations;
        }

        /// <summary>
        /// Every registration is disposed even if earlier ones throw; failures are gathered and
        /// rethrown together once. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (registrations is null)
            {
                return;
            }

            List<Exception>? exceptions = null;

            foreach (var registration in registrations)
            {
                try
                {
                    registration.Dispose();
                }
                catch (Exception ex)
                {
                    (exceptions ??= new()).Add(ex);
                }
            }
            registrations = null;

            if (exceptions is not null)
            {
                throw new AggregateException(exceptions);
            }
        }
    }

    /// <summary>
    /// The method names must match the names the server sends exactly, since dispatch is by string.
    /// </summary>
    private static IDisposable[] RegisterZenvolinVRCOSCLinkSharedIStateHubClient(HubConnection connection, OSCLink.Shared.IStateHubClient provider)
    {
        return new IDisposable[]
        {
                connection.On("OnStateUpdated", (System.Boolean destroyed) => provider.OnStateUpdated(destroyed)),
                connection.On("OnMenuUpdated", () => provider.OnMenuUpdated()),
                connection.On("OnStatePropertyUpdated", (Zenvolin.VRC.OSCLink.Shared.StatePropertyUpdateModel model) => provider.OnStatePropertyUpdated(model)),
                connection.On("OnStatePropertiesUpdated", (System.Collections.Generic.IReadOnlyList<Zenvolin.VRC.OSCLink.Shared.StatePropertyUpdateModel> models) => provider.OnStatePropertiesUpdated(models)),
        };
    }

    /// <summary>
    /// Server proxy; each call awaits the hub result and fails if the connection is not active.
    /// </summary>
    private sealed class GeneratedIStateHub : IStateHub
    {
        private readonly HubConnection connection;

        internal GeneratedIStateHub(HubConnection connection)
        {
            this.connection = connection;
        }

        public Task<string> CreateSession()
        {
            return connection.InvokeAsync<string>(
                "CreateSession")
            ;
        }

        public Task<StateHubReturnCode> JoinSession(string sessionId)
        {
            return connection.InvokeAsync<StateHubReturnCode>(
                "JoinSession",
                sessionId)
            ;
        }

        public Task LeaveSession()
        {
            return connection.InvokeAsync(
                "LeaveSession")
            ;
        }

        public Task UpdateStateProperty(Zenvolin.VRC.OSCLink.Shared.StatePropertyUpdateModel model)
        {
            return connection.InvokeAsync(
                "UpdateStateProperty",
                model)
            ;
        }

        public Task UpdateStateProperties(System.Collections.Generic.IReadOnlyList<Zenvolin.VRC.OSCLink.Shared.StatePropertyUpdateModel> models)
        {
            return connection.InvokeAsync(
                "UpdateStateProperties",
                models)
            ;
        }
    }
}
[AttributeUsage(AttributeTargets.Method)]
public sealed class HubClientProxyAttribute : Attribute
{
}
[AttributeUsage(AttributeTargets.Method)]
public sealed class HubServerProxyAttribute : Attribute
{
}
