/*
 * Bundles discovery, receiving, sending and state synchronization into one scoped OSC server that
 * reports message rates. StartAsync starts the parts in order, then counts Sent and Received
 * events and starts a background loop that publishes rates about every 100 ms. Dispose cancels the
 * shared token, which stops that loop.
 */
namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

using System.Diagnostics;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.VRC.OSCLink.App.Common;

[Scoped]
public class OscServer(
    ILogger<OscServer> logger,
    OscRecvService receiver,
    OscSendService sender,
    OscDiscoveryService discovery,
    StateSyncService stateSync)
        : IDisposable
{
    public event Action<OscServerStats>? StatsUpdated;
    public OscSendService Sender => sender;
    public OscRecvService Receiver => receiver;
    public OscDiscoveryService Discovery => discovery;
    public StateSyncService Sync => stateSync;

    private CancellationTokenSource? _cts = new();
    private Stopwatch _stopwatch = new();
    private int _sentCount = 0;
    private int _receivedCount = 0;

    /// <summary>
    /// Starts the OSC server and begins listening and broadcasting on the shared
    /// task pool. You need to call <see cref="Dispose" /> to stop it when done.
    /// </summary>
    public async Task StartAsync()
    {
        logger.LogDebug("Starting");

        discovery.Start();
        receiver.Start();
        sender.Initialize();

        await stateSync.StartAsync(_cts!.Token);
        
        // Handlers are attached only after state sync has started, so messages exchanged before
        // then are not counted.
        sender.Sent += OnMessageSent;
        receiver.Received += OnMessageReceived;

        // Not awaited: the loop runs in the background until Dispose cancels the token.
        StatsLoop(_cts!.Token);
    }

    private void OnMessageSent(OscMessage message)
    {
        this._sentCount++;
    }

    private void OnMessageReceived(OscMessage message)
    {
        this._receivedCount++;
    }

    private async void StatsLoop(CancellationToken cancellationToken)
    {
        this._stopwatch.Start();
        while (!cancellationToken.IsCancellationRequested)
        {
            // The delay ignores the token, so cancellation is seen only at the next loop check,
            // after the current delay has finished.
            await Task.Delay(100, CancellationToken.None);
            
            double seconds = _stopwatch.Elapsed.TotalSeconds;
            // Counts are divided by the measured interval; for example, 5 messages sent over 0.1
            // seconds give a send rate of 50 per second.
            this.StatsUpdated?.Invoke(new OscServerStats(this._sentCount / seconds, this._receivedCount / seconds));
            this._sentCount = 0;
            this._receivedCount = 0;
            _stopwatch.Restart();
        }
    }

    /// <summary>
    /// Stops the OSC server and releases its resources.
    /// </summary>
    public void Dispose()
    {
        logger.LogDebug("Stopping");
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
    }
}

public readonly record struct OscServerStats(double SendRate, double ReceiveRate);
