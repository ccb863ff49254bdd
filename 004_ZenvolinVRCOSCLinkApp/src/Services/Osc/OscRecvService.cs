/*
 * Owns one UDP socket per scope and turns its packets into OSC messages. Start opens the socket
 * once and leaves a receive loop running. Each packet is parsed, and every message in it is raised
 * through Received and then handed to the dispatcher. Dispose ends the loop by cancelling and
 * closing the socket.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Options;
using Zenvolin.DependencyInjection.Extensions.Attributes;

namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

/// <summary>
/// Receives OSC over UDP: on the port advertised through OSCQuery when that is on, else on
/// Host:ReceivePort. Every message is raised through <see cref="Received"/> and dispatched to the
/// listeners of its address.
/// </summary>
[Scoped]
public class OscRecvService(
    ILogger<OscRecvService> logger,
    IOptionsSnapshot<OscConfiguration> config,
    OscDiscoveryService discovery)
        : IDisposable
{
    private readonly OscMessageDispatcher _dispatcher = new();
    private readonly CancellationTokenSource _cts = new();
    private UdpClient? _socket;

    public event OscMessageHandler? Received;

    public IPEndPoint? Endpoint => (IPEndPoint?)_socket?.Client.LocalEndPoint;

    /// <summary>
    /// Later calls do nothing, so the endpoint is fixed by the first call.
    /// </summary>
    public void Start()
    {
        if (_socket is not null)
            return;

        // Host must be an IP address literal, since it is parsed rather than resolved.
        var endpoint = discovery.OscEndpoint ?? new IPEndPoint(IPAddress.Parse(config.Value.Host), config.Value.ReceivePort);
        _socket = new UdpClient(endpoint);
        logger.LogInformation("Receiving OSC on {endpoint}", endpoint);
        // The loop's task is not awaited. Any exception the loop does not catch, including one
        // thrown by a handler, ends it.
        _ = ReceiveAsync(_socket, _cts.Token);
    }

    public void RegisterListener(string address, OscEndpointListenerScope scope, OscMessageHandler handler)
        => _dispatcher.Register(address, scope, handler);

    private async Task ReceiveAsync(UdpClient socket, CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            List<OscMessage> messages;
            // Cancellation and disposal end the loop quietly. A socket error or an unreadable
            // packet is logged, and the loop goes on to the next packet.
            try
            {
                var packet = await socket.ReceiveAsync(cancellationToken);
                messages = OscMessage.Parse(packet.Buffer);
            }
            catch (Exception e) when (e is OperationCanceledException or ObjectDisposedException)
            {
                return;
            }
            catch (Exception e) when (e is SocketException or EndOfStreamException or NotSupportedException)
            {
                logger.LogWarning("Dropped an OSC packet: {message}", e.Message);
                continue;
            }

            foreach (var message in messages)
            {
                Received?.Invoke(message);
                _dispatcher.Dispatch(message);
            }
        }
    }

    public void Dispose()
    {
        // Cancelling first lets the pending receive end as cancellation, which the loop treats as
        // a quiet stop.
        _cts.Cancel();
        _socket?.Dispose();
        _cts.Dispose();
    }
}
