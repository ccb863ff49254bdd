using System.Collections.Concurrent;

namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

/// <summary>
/// Hands each message to the listeners of its address (<see cref="OscEndpointListenerScope.Node"/>)
/// and to those of the nodes above it (<see cref="OscEndpointListenerScope.Tree"/>).
/// </summary>
public class OscMessageDispatcher
{
    private readonly ConcurrentDictionary<string, List<(OscEndpointListenerScope Scope, OscMessageHandler Handler)>> _listeners = new();

    public void Register(string address, OscEndpointListenerScope scope, OscMessageHandler handler)
    {
        var list = _listeners.GetOrAdd(address.TrimEnd('/'), _ => []);
        lock (list)
            list.Add((scope, handler));
    }

    public void Dispatch(OscMessage message)
    {
        // Walks from the address up to the root: "/avatar/change", "/avatar", "".
        for (var node = message.Address.TrimEnd('/'); ; node = node[..node.LastIndexOf('/')])
        {
            if (_listeners.TryGetValue(node, out var list))
            {
                (OscEndpointListenerScope Scope, OscMessageHandler Handler)[] listeners;
                lock (list)
                    listeners = [.. list];
                foreach (var (scope, handler) in listeners)
                    if (scope == OscEndpointListenerScope.Tree || node.Length == message.Address.TrimEnd('/').Length)
                        handler(message);
            }

            if (node.Length == 0)
                break;
        }
    }
}
