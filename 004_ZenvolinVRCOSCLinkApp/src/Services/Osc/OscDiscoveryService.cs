/*
 * Starts an OSCQuery service from the bound configuration, which advertises this app's OSC and
 * OSCQuery endpoints and listens for other services. Every discovered service other than our own
 * raises a general event. Services whose name starts with "VRChat-Client-" go through pairing: an
 * OSC profile is stored in VrchatOsc, and an OSCQuery profile is accepted into VrchatOscQuery only
 * once VrchatOsc holds a profile with the same name. Either kind can arrive first, so the OSC
 * handler also looks up and pairs a matching OSCQuery profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.Utilities;
using VRC.OSCQuery;

namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

/// <summary>
/// Services used for advertising and discovering OSCQuery services.
/// </summary>
[Scoped]
public sealed class OscDiscoveryService : IDisposable
{
    private readonly ILogger<OscDiscoveryService> _logger;
    private readonly IOptionsSnapshot<OscConfiguration> _config;
    /// <summary>
    /// Null until Start builds the service and again after Dispose; Start returns early while it is
    /// set.
    /// </summary>
    private OSCQueryService? _service;

    public OscDiscoveryService(
        ILogger<OscDiscoveryService> logger,
        IOptionsSnapshot<OscConfiguration> config)
    {
        _logger = logger;
        _config = config;
        // The observables are created here rather than in Start, so subscribers can use them
        // before Start runs or when OSCQuery is disabled.
        VrchatOsc = new();
        VrchatOscQuery = new();
    }

    /// <summary>
    /// Raised for each discovered OSC service except our own advertisement, before VRChat
    /// filtering; OscQueryServiceDiscovered does the same for OSCQuery services.
    /// </summary>
    public event Action<OSCQueryServiceProfile>? OscServiceDiscovered;
    public event Action<OSCQueryServiceProfile>? OscQueryServiceDiscovered;

    public AsyncObservable<OSCQueryServiceProfile> VrchatOsc { get; }
    public AsyncObservable<OSCQueryServiceProfile> VrchatOscQuery { get; }

    /// <summary>
    /// Set by Start to the OSCQuery address paired with the resolved UDP and TCP ports; null before
    /// that or when OSCQuery is disabled.
    /// </summary>
    public IPEndPoint? OscEndpoint { get; private set; }
    public IPEndPoint? OscQueryEndpoint { get; private set; }

    /// <summary>
    /// Activates OSCQuery advertisements and listens for other OSCQuery services.
    /// </summary>
    public void Start()
    {
        if (_service is not null)
            return;

        // A missing OscQuery section and Enabled set to false both leave the service unbuilt.
        if (_config.Value.OscQuery is not { Enabled: true } oscq)
        {
            _logger.LogDebug(@"OSCQuery is disabled");
            return;
        }
        
        // IPAddress.Parse throws FormatException on a host name, so Address and Host must be IP
        // literals here.
        var address = IPAddress.Parse(oscq.Address);
        var hostAddress = IPAddress.Parse(_config.Value.Host);
        
        // A configured port of 0 is replaced by a free port found at runtime. For example, TcpPort
        // 0 might resolve to 54321, while UdpPort 9001 stays 9001.
        var tcpPort = GetTcpPort(oscq.TcpPort);
        var udpPort = GetUdpPort(oscq.UdpPort);
        var serviceName = oscq.ServiceName;

        OscEndpoint = new(address, udpPort);
        OscQueryEndpoint = new(address, tcpPort);

        _logger.LogInformation(
            "Configuring {serviceName}\n" +
            "osc: {oscEndpoint}\n" +
            "oscq: {oscqEndpoint}\n" +
            "host: {hostAddress}\n",
            serviceName,
            OscEndpoint,
            OscQueryEndpoint,
            hostAddress
        );
        
        _service = new OSCQueryServiceBuilder()
            .WithOscIP(address)
            .WithHostIP(hostAddress)
            .WithUdpPort(udpPort)
            .WithTcpPort(tcpPort)
            .WithServiceName(serviceName)
            .AdvertiseOSC()
            .AdvertiseOSCQuery()
            .WithDiscovery(new MeaModDiscovery(null))
            .StartHttpServer()
            .Build();

        _service.OnOscServiceAdded += serviceProfile =>
        {
            // Our own advertisement is discovered too, so it is skipped by name.
            if (serviceProfile.name == serviceName)
                return;

            OscServiceDiscovered?.Invoke(serviceProfile);

            // Only names with this prefix are treated as VRChat candidates.
            if (!serviceProfile.name.StartsWith(@"VRChat-Client-"))
                return;

            OnVrcOscDiscovered(serviceProfile);
        };
        
        _service.OnOscQueryServiceAdded += serviceProfile =>
        {
            if (serviceProfile.name == serviceName)
                return;
            
            OscQueryServiceDiscovered?.Invoke(serviceProfile);

            if (!serviceProfile.name.StartsWith(@"VRChat-Client-"))
                return;

            OnVrcOscQueryDiscovered(serviceProfile);
        };

        // Registers /avatar as read-only and /avatar/parameters as read-write bool endpoints.
        _service.AddEndpoint<bool>("/avatar", Attributes.AccessValues.ReadOnly);
        _service.AddEndpoint<bool>("/avatar/parameters", Attributes.AccessValues.ReadWrite);
    }

    /// <summary>
    /// On VRChat OSC service discovered.
    /// </summary>
    /// <param name="service"></param>
    private void OnVrcOscDiscovered(OSCQueryServiceProfile service)
    {
        // Entered when no OSC profile is stored yet, or the stored one has a different address or
        // port. A repeat advertisement of the same endpoint skips the update but still reaches the
        // pairing check below.
        if (VrchatOsc.Value?.address.Equals(service.address) is not true || VrchatOsc.Value?.port != service.port)
        {
            // Address in use?
            if (!GetOutboundIpAddresses().Contains(service.address))
                return;
            
            _logger.LogInformation(@"VRChat OSC found: '{name}' at {address}:{port}", service.name, service.address, service.port);
            // Storing the value is what OnVrcOscQueryDiscovered waits for through
            // VrchatOsc.GetAsync.
            VrchatOsc.Value = service;

            // Override discovered OSCQ if the name differs (VRChat changed OSCQ service name?)
            if (VrchatOscQuery.IsCompleted && VrchatOscQuery.Value?.name != service.name)
            {
                // Searches the OSCQuery profiles already known to the service for one whose name
                // matches the new OSC profile.
                if (_service?
                        .GetOSCQueryServices()
                        .FirstOrDefault(x => x.serviceType == OSCQueryServiceProfile.ServiceType.OSCQuery && x.name == service.name) is { } x)
                {
                    _logger.LogInformation(@"VRChat service name changed; switching OSCQ");
                    OnVrcOscQueryDiscovered(x);
                }
            }
        }
        
        // VRChat may sometimes broadcast OSC before OSCQ
        if (VrchatOscQuery.Value?.name != service.name &&
            _service?
                .GetOSCQueryServices()
                .FirstOrDefault(x => x.serviceType == OSCQueryServiceProfile.ServiceType.OSCQuery && x.name == service.name) is { } oscq)
        {
            // Pairs an OSCQuery profile that was discovered before this OSC profile and is not yet
            // the stored one.
            OnVrcOscQueryDiscovered(oscq);
        }
    }

    /// <summary>
    /// On VRChat OSCQuery service discovered.
    /// </summary>
    /// <param name="service"></param>
    private void OnVrcOscQueryDiscovered(OSCQueryServiceProfile service)
    {
        // Sometimes OSCQ is advertised before OSC, so we give it some time to find the correct pairing
        if (!VrchatOsc.GetAsync().Wait(5000))
        {
            // Reached when no OSC profile is stored within 5000 ms. Wait blocks the calling
            // discovery callback for that time.
            _logger.LogWarning(@"OSCQ '{name}' service found, but it took too long to discover an OSC service", service.name);
            return;
        }

        // The OSCQuery service discovered does not pair with the expected OSC discovery
        if (!Equals(VrchatOsc.Value.name, service.name))
        {
            // An OSCQuery profile is kept only if its name matches the stored OSC profile.
            _logger.LogTrace(@"Ignored unknown OSCQ '{name}' at {address}:{port}", service.name, service.address, service.port);
            return;
        }
        
        // Same address and port check as for OSC, so a repeat advertisement neither rewrites the
        // value nor logs again.
        if (VrchatOscQuery.Value?.address.Equals(service.address) is not true || VrchatOscQuery.Value?.port != service.port)
        {
            // Address in use?
            if (!GetOutboundIpAddresses().Contains(service.address))
                return;
            
            _logger.LogInformation(@"VRChat OSC Query found: '{name}' at {address}:{port}", service.name, service.address, service.port);
            VrchatOscQuery.Value = service;
        }
    }

    /// <summary>
    /// Collects the IPv4 unicast addresses of interfaces that are up. A VRChat profile is accepted
    /// only if its address is among them.
    /// </summary>
    private static IEnumerable<IPAddress> GetOutboundIpAddresses() => NetworkInterface.GetAllNetworkInterfaces()
        .Where(n => n.OperationalStatus == OperationalStatus.Up)
        .SelectMany(n => n.GetIPProperties().UnicastAddresses)
        .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
        .Select(x => x.Address);
    
    // Hacks since Windows API does not facilitate dynamic ports
    private static int GetTcpPort(int port)
    {
        // A nonzero port is used as configured.
        if (port != 0)
            return port;
        
        // IPv4 probably fine
        using var listener = new TcpListener(IPAddress.Loopback, port);
        // Binding port 0 lets the OS pick a free port. The port is read back and released by Stop,
        // so the OSCQuery service can bind it afterwards.
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static int GetUdpPort(int port)
    {
        if (port != 0)
            return port;
        
        // Same approach for UDP: the client binds an OS-chosen port, and disposing it releases
        // that port.
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        return ((IPEndPoint)udp.Client.LocalEndPoint!).Port;
    }

    public void Dispose()
    {
        // Returns early if Start never built the service or Dispose already ran, so the
        // observables are disposed at most once.
        if (_service is null)
            return;
        
        _logger.LogDebug(@"Disposing");
        _service.Dispose();
        _service = null;
        
        VrchatOsc.Dispose();
        VrchatOscQuery.Dispose();
    }
}
