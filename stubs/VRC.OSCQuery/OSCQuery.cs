// Stand-in for the game's OSCQuery library, which no registry here serves: the members its callers
// use. Services are advertised and discovered through a folder (OSCQUERY_DISCOVERY_FOLDER, by
// default oscquery-discovery in the temporary folder) instead of multicast DNS, which this machine
// does not carry; the OSCQuery tree is answered over HTTP.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace VRC.OSCQuery;

public static class Attributes
{
    public enum AccessValues
    {
        NoValue = 0,
        ReadOnly = 1,
        WriteOnly = 2,
        ReadWrite = 3,
    }
}

public class OSCQueryServiceProfile(string name, IPAddress address, int port, OSCQueryServiceProfile.ServiceType serviceType)
{
    public enum ServiceType
    {
        Unknown,
        OSCQuery,
        OSC,
    }

    public string name = name;
    public IPAddress address = address;
    public int port = port;
    public ServiceType serviceType = serviceType;
}

/// <summary>
/// A node of an OSCQuery tree, in the JSON form of the OSCQuery specification.
/// </summary>
public class OSCQueryNode
{
    [JsonPropertyName("DESCRIPTION")] public string? Description { get; set; }
    [JsonPropertyName("FULL_PATH")] public string? FullPath { get; set; }
    [JsonPropertyName("ACCESS")] public Attributes.AccessValues Access { get; set; }
    [JsonPropertyName("TYPE")] public string? OscType { get; set; }
    [JsonPropertyName("VALUE")] public object[] Value { get; set; } = [];
    [JsonPropertyName("CONTENTS")] public IDictionary<string, OSCQueryNode>? Contents { get; set; }

    [JsonIgnore] public bool HasReadAccess => Access.HasFlag(Attributes.AccessValues.ReadOnly);
    [JsonIgnore] public bool HasWriteAccess => Access.HasFlag(Attributes.AccessValues.WriteOnly);
}

public class OSCQueryRootNode : OSCQueryNode
{
    public OSCQueryRootNode()
    {
        FullPath = "/";
    }

    /// <summary>
    /// Reads a tree; values come out as string, bool, int (type tag i) or float.
    /// </summary>
    public static OSCQueryRootNode? FromString(string json)
    {
        var root = JsonSerializer.Deserialize<OSCQueryRootNode>(json);
        if (root is not null)
            ConvertValues(root);
        return root;
    }

    private static void ConvertValues(OSCQueryNode node)
    {
        node.Value = node.Value.Select((x, i) => x is JsonElement e ? ToValue(e, node.OscType?.ElementAtOrDefault(i)) : x).ToArray()!;
        foreach (var child in node.Contents?.Values ?? Enumerable.Empty<OSCQueryNode>())
            ConvertValues(child);
    }

    private static object? ToValue(JsonElement element, char? type) => element.ValueKind switch
    {
        JsonValueKind.String => element.GetString(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Number when type == 'i' => element.GetInt32(),
        JsonValueKind.Number => element.GetSingle(),
        _ => null,
    };

    public OSCQueryNode? GetNodeWithPath(string path)
    {
        OSCQueryNode? node = this;
        foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            node = node?.Contents is { } contents && contents.TryGetValue(part, out var child) ? child : null;
        return node;
    }

    /// <summary>
    /// The node at the path, with the container nodes above it created as needed.
    /// </summary>
    internal OSCQueryNode AddNode(string path)
    {
        OSCQueryNode node = this;
        var fullPath = "";
        foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            fullPath += "/" + part;
            node.Contents ??= new Dictionary<string, OSCQueryNode>();
            if (!node.Contents.TryGetValue(part, out var child))
                node.Contents[part] = child = new OSCQueryNode { FullPath = fullPath };
            node = child;
        }
        return node;
    }
}

/// <summary>
/// Advertises services as files of the discovery folder and reports the services the other files
/// describe.
/// </summary>
public sealed class MeaModDiscovery : IDisposable
{
    private readonly ILogger? _logger;
    private readonly Timer _timer;
    private readonly Lock _syncRoot = new();
    private readonly Dictionary<string, OSCQueryServiceProfile> _known = [];
    private readonly List<string> _advertised = [];

    public static string Folder => Environment.GetEnvironmentVariable("OSCQUERY_DISCOVERY_FOLDER")
        ?? Path.Join(Path.GetTempPath(), "oscquery-discovery");

    public MeaModDiscovery(ILogger? logger)
    {
        _logger = logger;
        Directory.CreateDirectory(Folder);
        _timer = new Timer(_ => Refresh(), null, TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(500));
    }

    public event Action<OSCQueryServiceProfile>? OnOscServiceAdded;
    public event Action<OSCQueryServiceProfile>? OnOscQueryServiceAdded;

    private record Entry(string Name, string Address, int Port, OSCQueryServiceProfile.ServiceType Type);

    public void Advertise(OSCQueryServiceProfile profile)
    {
        var file = Path.Join(Folder, $"{profile.name}.{profile.serviceType}.json");
        File.WriteAllText(file, JsonSerializer.Serialize(new Entry(profile.name, profile.address.ToString(), profile.port, profile.serviceType)));
        lock (_syncRoot)
            _advertised.Add(file);
    }

    public IEnumerable<OSCQueryServiceProfile> GetServices()
    {
        lock (_syncRoot)
            return _known.Values.ToList();
    }

    private void Refresh()
    {
        var added = new List<OSCQueryServiceProfile>();
        lock (_syncRoot)
        {
            var seen = new HashSet<string>();
            foreach (var file in Directory.EnumerateFiles(Folder, "*.json"))
            {
                try
                {
                    var text = File.ReadAllText(file);
                    seen.Add(text);
                    if (_known.ContainsKey(text) || JsonSerializer.Deserialize<Entry>(text) is not { } entry)
                        continue;
                    var profile = new OSCQueryServiceProfile(entry.Name, IPAddress.Parse(entry.Address), entry.Port, entry.Type);
                    _known[text] = profile;
                    added.Add(profile);
                }
                catch (Exception e) when (e is IOException or JsonException or FormatException)
                {
                    _logger?.LogDebug("Skipped discovery file {file}: {message}", file, e.Message);
                }
            }
            // A service whose file is gone is forgotten, so advertising it again reports it again.
            foreach (var gone in _known.Keys.Where(x => !seen.Contains(x)).ToList())
                _known.Remove(gone);
        }

        // OSC services first: a service's OSCQuery profile is paired with its OSC profile.
        foreach (var profile in added.OrderBy(x => x.serviceType != OSCQueryServiceProfile.ServiceType.OSC))
        {
            if (profile.serviceType == OSCQueryServiceProfile.ServiceType.OSC)
                OnOscServiceAdded?.Invoke(profile);
            else
                OnOscQueryServiceAdded?.Invoke(profile);
        }
    }

    public void Dispose()
    {
        _timer.Dispose();
        lock (_syncRoot)
            foreach (var file in _advertised)
                File.Delete(file);
    }
}

public class OSCQueryServiceBuilder
{
    private readonly OSCQueryService _service = new();
    private bool _advertiseOsc, _advertiseOscQuery, _startHttpServer;

    public OSCQueryServiceBuilder WithOscIP(IPAddress address) { _service.OscIP = address; return this; }
    public OSCQueryServiceBuilder WithHostIP(IPAddress address) { _service.HostIP = address; return this; }
    public OSCQueryServiceBuilder WithUdpPort(int port) { _service.OscPort = port; return this; }
    public OSCQueryServiceBuilder WithTcpPort(int port) { _service.TcpPort = port; return this; }
    public OSCQueryServiceBuilder WithServiceName(string name) { _service.ServerName = name; return this; }
    public OSCQueryServiceBuilder AdvertiseOSC() { _advertiseOsc = true; return this; }
    public OSCQueryServiceBuilder AdvertiseOSCQuery() { _advertiseOscQuery = true; return this; }
    public OSCQueryServiceBuilder WithDiscovery(MeaModDiscovery discovery) { _service.Discovery = discovery; return this; }
    public OSCQueryServiceBuilder StartHttpServer() { _startHttpServer = true; return this; }

    public OSCQueryService Build()
    {
        if (_startHttpServer)
            _service.StartHttpServer();
        var discovery = _service.Discovery ??= new MeaModDiscovery(null);
        if (_advertiseOsc)
            discovery.Advertise(new(_service.ServerName, _service.OscIP, _service.OscPort, OSCQueryServiceProfile.ServiceType.OSC));
        if (_advertiseOscQuery)
            discovery.Advertise(new(_service.ServerName, _service.HostIP, _service.TcpPort, OSCQueryServiceProfile.ServiceType.OSCQuery));
        return _service;
    }
}

/// <summary>
/// An advertised service: its OSCQuery tree, answered over HTTP, and the services it discovers.
/// </summary>
public class OSCQueryService : IDisposable
{
    private HttpListener? _listener;
    private MeaModDiscovery? _discovery;
    private readonly OSCQueryRootNode _root = new();

    public string ServerName { get; set; } = "OSCQueryService";
    public IPAddress OscIP { get; set; } = IPAddress.Loopback;
    public IPAddress HostIP { get; set; } = IPAddress.Loopback;
    public int OscPort { get; set; } = 9000;
    public int TcpPort { get; set; } = 8080;

    public event Action<OSCQueryServiceProfile>? OnOscServiceAdded;
    public event Action<OSCQueryServiceProfile>? OnOscQueryServiceAdded;

    internal MeaModDiscovery? Discovery
    {
        get => _discovery;
        set
        {
            _discovery = value!;
            _discovery.OnOscServiceAdded += x => OnOscServiceAdded?.Invoke(x);
            _discovery.OnOscQueryServiceAdded += x => OnOscQueryServiceAdded?.Invoke(x);
        }
    }

    /// <summary>
    /// This returns every discovered profile, OSC ones included, whereas the library returns only
    /// OSCQuery services here and lists OSC services through GetOSCServices.
    /// </summary>
    public IEnumerable<OSCQueryServiceProfile> GetOSCQueryServices() => _discovery?.GetServices() ?? [];

    /// <summary>
    /// Adds a node of the type of <typeparamref name="T"/> to the tree.
    /// </summary>
    public bool AddEndpoint<T>(string path, Attributes.AccessValues access, object[]? initialValue = null)
    {
        lock (_root)
        {
            // An existing node is reused and overwritten, and true is always returned, whereas the
            // library returns false without changes for a path that already exists or does not
            // start with a slash.
            var node = _root.AddNode(path);
            node.Access = access;
            node.OscType = Type.GetTypeCode(typeof(T)) switch
            {
                TypeCode.Boolean => "T",
                TypeCode.Int32 => "i",
                TypeCode.Single => "f",
                TypeCode.String => "s",
                _ => throw new NotSupportedException($"OSCQuery endpoints of type {typeof(T)} are not supported"),
            };
            node.Value = initialValue ?? [];
        }
        return true;
    }

    public void RemoveEndpoint(string path)
    {
        lock (_root)
        {
            var separator = path.LastIndexOf('/');
            _root.GetNodeWithPath(path[..separator])?.Contents?.Remove(path[(separator + 1)..]);
        }
    }

    public void SetValue(string path, object[] value)
    {
        lock (_root)
        {
            if (_root.GetNodeWithPath(path) is { } node)
                node.Value = value;
        }
    }

    internal void StartHttpServer()
    {
        _listener = new HttpListener();
        _listener.Prefixes.Add($"http://{HostIP}:{TcpPort}/");
        _listener.Start();
        _ = ServeAsync(_listener);
    }

    private async Task ServeAsync(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            string json;
            lock (_root)
            {
                // Only the path is read, so a ?HOST_INFO query gets the node's tree, whereas the
                // library answers it with host information such as the OSC port.
                json = _root.GetNodeWithPath(context.Request.Url?.AbsolutePath ?? "/") is { } node ? JsonSerializer.Serialize(node) : "";
            }
            context.Response.StatusCode = json.Length == 0 ? 404 : 200;
            context.Response.ContentType = "application/json";
            var bytes = Encoding.UTF8.GetBytes(json);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener?.Close();
        _discovery?.Dispose();
        GC.SuppressFinalize(this);
    }
}
