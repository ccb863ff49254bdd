using System.Collections.Generic;

namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

/// <param name="OscQuery">The configuration of OSCQuery.</param>
/// <param name="Host">The name or IP address to listen on.</param>
/// <param name="ReceivePort">The port to listen on for incoming messages.</param>
/// <param name="SendPort">The port to send messages to.</param>
/// <param name="AutoStart">Whether the application should auto start on boot.</param>
/// <param name="SyncBlacklist">Excluded configuration sections when syncing configuration.</param>
public record OscConfiguration
{
    /// <summary>
    /// When this is null or not enabled, Start returns early, so nothing is advertised and no
    /// services are discovered.
    /// </summary>
    public OscQueryConfiguration? OscQuery { get; set; }
    /// <summary>
    /// Start parses this with IPAddress.Parse, so it must be an IP literal; a host name throws.
    /// </summary>
    public required string Host { get; set; }
    public required int ReceivePort { get; set; }
    public required int SendPort { get; set; }
    public bool AutoStart { get; set; }
    public List<string>? SyncBlacklist { get; set; }
}
