namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

/// <param name="Enabled">Whether OSCQuery is enabled.</param>
/// <param name="ServiceName">Service name used for mDNS advertisements.</param>
/// <param name="Address">Name or IP address for OSCQuery websocket and HTTP server to listen on.</param>
/// <param name="TcpPort">Websocket port used for OSCQuery.</param>
/// <param name="UdpPort">Receiver port used by SendOSC.</param>
public record OscQueryConfiguration
{
    public required bool Enabled { get; set; }
    public required string ServiceName { get; set; }
    /// <summary>
    /// Parsed with IPAddress.Parse in Start, so a host name throws.
    /// </summary>
    public required string Address { get; set; }
    /// <summary>
    /// Zero makes Start pick a free loopback port; any other value is used unchecked.
    /// </summary>
    public required int TcpPort { get; set; }
    public required int UdpPort { get; set; }
}
