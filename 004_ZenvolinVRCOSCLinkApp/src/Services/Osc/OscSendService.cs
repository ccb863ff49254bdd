/*
 * Sends OSC messages over a UDP socket connected to one target: first the configured host and send
 * port, then any endpoint that VRChat OSC discovery reports. Initialize must run before any send,
 * because sending without a socket throws. Each message is serialized into one reused pooled
 * buffer, and only the bytes written are sent before Sent fires. Disposal cancels the shared
 * token, which ends pending sends and pause waits.
 */
namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using CommunityToolkit.HighPerformance;
using Microsoft.Extensions.Options;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.Utilities;

[Scoped]
public class OscSendService(
    ILogger<OscSendService> logger,
    IOptionsSnapshot<OscConfiguration> config,
    OscDiscoveryService discovery)
        : IDisposable
{
    public event OscMessageHandler? Sent;
    private bool disposed;
    private readonly CancellationTokenSource cts = new();
    private UdpClient? socket;
    private CancellationTokenSource? ctsStop;
    private readonly IMemoryOwner<byte> buffer = MemoryPool<byte>.Shared.Rent(4096);

    public void Initialize()
    {
        // Set the port up front
        IPEndPoint defaultEndpoint = new(IPAddress.Parse(config.Value.Host), config.Value.SendPort);
        UpdateTarget(defaultEndpoint);

        discovery.VrchatOsc.SubscribeAndInvoke(OnVrchatDiscovered);
    }

    /// <summary>
    /// Keeps the socket when its remote endpoint already equals the new one. Otherwise it replaces
    /// the socket and returns the local endpoint after a successful connect, or null when
    /// connecting fails.
    /// </summary>
    public IPEndPoint? UpdateTarget(IPEndPoint endpoint)
    {
        // Don't do anything if the new target is the same
        if (Equals(socket?.Client.RemoteEndPoint, endpoint))
            return endpoint;

        // Set the new port
        socket?.Dispose();
        socket = new UdpClient();
        logger.LogInformation("Changing target to {endpoint}", endpoint);

        try
        {
            socket.Connect(endpoint);
            return (IPEndPoint?)socket.Client.LocalEndPoint;
        }
        catch (SocketException e)
        {
            logger.LogWarning("Could not bind to sender endpoint: {endpoint}. {message}", endpoint, e.Message);
        }
        finally
        {
            // Reset the abort signal
            ctsStop?.Dispose();
            // Runs on both success and failure, so every target change leaves a fresh, uncancelled
            // pause signal linked to the disposal token.
            ctsStop = CancellationTokenSource.CreateLinkedTokenSource(cts.Token);
        }

        return null;
    }

    public Task SendAsync(string endpoint, object data)
        => SendAsync(OscMessage.Create(endpoint, data));

    public async Task SendAsync(OscMessage message)
    {
        ThrowIfNoTarget();
        
        try
        {
            // Wait while paused
            while (ctsStop?.IsCancellationRequested == true)
                await Task.Delay(100, cts.Token);

            // Serialize
            using Stream s = buffer.Memory.AsStream();
            message.Serialize(s);

            // Slicing to the stream position sends only this message's bytes, not the whole rented
            // buffer.
            await socket.SendAsync(buffer.Memory.Slice(0, (int)s.Position), cts.Token);
            // Raised only after a successful send; the server counts these calls to compute its
            // send rate.
            Sent?.Invoke(message);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            logger.LogError("Error while sending OSC message: {e}", e);
        }
    }

    [MemberNotNull(nameof(socket))]
    private void ThrowIfNoTarget()
    {
        if (socket is null)
            throw new InvalidOperationException("No target was set");
    }

    private void OnVrchatDiscovered(object? sender, ValueChangedEventArgs<global::VRC.OSCQuery.OSCQueryServiceProfile?> e)
    {
        var service = e.Value;
        // A null profile leaves the current target in place.
        if (service is null)
            return;

        UpdateTarget(new IPEndPoint(service.address, service.port));
    }

    public void Dispose()
    {
        // Later calls return here, so the socket, token source and pooled buffer are released only
        // once.
        if (this.disposed)
            return;
        this.disposed = true;

        socket?.Dispose();
        cts.Cancel();
        cts.Dispose();
        buffer.Dispose();
    }
}
