using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using VRC.OSCQuery;
using Zenvolin.VRC.OSCLink.App.Services.Osc;

namespace Game;

public class AvatarSettings
{
    public string Name { get; set; } = "";

    /// <summary>
    /// Parameter name and type: Bool, Int or Float.
    /// </summary>
    public Dictionary<string, string> Parameters { get; set; } = [];
}

public class GameSettings
{
    public string Host { get; set; } = "127.0.0.1";
    public int ReceivePort { get; set; } = 9000;
    public int SendPort { get; set; } = 9001;
    public string ServiceName { get; set; } = "VRChat-Client-Stand-in";
    public string UserId { get; set; } = "usr_standin";
    public Dictionary<string, AvatarSettings> Avatars { get; set; } = [];
}

/// <summary>
/// The game's OSC side: an avatar's parameters, OSC in and out, OSCQuery.
/// </summary>
public sealed class OscGame(GameSettings settings) : IDisposable
{
    private readonly IPAddress _host = IPAddress.Parse(settings.Host);
    private readonly UdpClient _socket = new(new IPEndPoint(IPAddress.Parse(settings.Host), settings.ReceivePort));
    private readonly Dictionary<string, object> _values = [];

    /// <summary>
    /// The game's input addresses: the voice toggle and the movement and look axes.
    /// </summary>
    private readonly Dictionary<string, object> _inputs = new()
    {
        ["/input/Voice"] = 0, ["/input/Horizontal"] = 0f, ["/input/Vertical"] = 0f,
        ["/input/LookHorizontal"] = 0f, ["/input/LookVertical"] = 0f,
    };
    private readonly Lock _syncRoot = new();
    private OSCQueryService? _oscQuery;
    private string? _avatar;

    public void Start()
    {
        var tcp = new TcpListener(_host, 0);
        tcp.Start();
        var tcpPort = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();

        _oscQuery = new OSCQueryServiceBuilder()
            .WithServiceName(settings.ServiceName)
            .WithHostIP(_host)
            .WithOscIP(_host)
            .WithTcpPort(tcpPort)
            .WithUdpPort(settings.ReceivePort)
            .AdvertiseOSC()
            .AdvertiseOSCQuery()
            .WithDiscovery(new MeaModDiscovery(null))
            .StartHttpServer()
            .Build();
        _oscQuery.AddEndpoint<string>("/avatar/change", Attributes.AccessValues.ReadWrite, [""]);
        foreach (var (path, value) in _inputs)
        {
            if (value is int)
                _oscQuery.AddEndpoint<int>(path, Attributes.AccessValues.WriteOnly, [value]);
            else
                _oscQuery.AddEndpoint<float>(path, Attributes.AccessValues.WriteOnly, [value]);
        }
        _oscQuery.OnOscServiceAdded += x =>
        {
            if (x.name != settings.ServiceName)
                Console.WriteLine($"Game: found OSC service '{x.name}' at {x.address}:{x.port}");
        };
        _ = ReceiveAsync();
    }

    /// <summary>
    /// Where the game sends: its SendPort and every OSC service discovered but its own.
    /// </summary>
    private IEnumerable<IPEndPoint> Targets() => _oscQuery!.GetOSCQueryServices()
        .Where(x => x.serviceType == OSCQueryServiceProfile.ServiceType.OSC && x.name != settings.ServiceName)
        .Select(x => new IPEndPoint(x.address, x.port))
        .Prepend(new IPEndPoint(_host, settings.SendPort))
        .Distinct();

    private async Task ReceiveAsync()
    {
        while (true)
        {
            UdpReceiveResult packet;
            try
            {
                packet = await _socket.ReceiveAsync();
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                continue;
            }

            foreach (var message in OscMessage.Parse(packet.Buffer))
            {
                var (values, name) = message.Address.StartsWith("/avatar/parameters/")
                    ? (_values, message.Address["/avatar/parameters/".Length..])
                    : (_inputs, message.Address);
                lock (_syncRoot)
                {
                    // An address outside these inputs and the worn avatar's parameters is only
                    // logged as ignored; VRChat also accepts further inputs, such as /input/Jump
                    // and /input/Run.
                    if (!values.TryGetValue(name, out var old) || message.Arguments.FirstOrDefault() is not { } value)
                    {
                        Console.WriteLine($"Game: ignored {message.Address} {string.Join(" ", message.Arguments)}");
                        continue;
                    }
                    // Inputs are only stored and mirrored into the OSCQuery tree, whereas VRChat
                    // acts on them by moving the player or toggling voice.
                    values[name] = Convert.ChangeType(value, old.GetType(), CultureInfo.InvariantCulture);
                    _oscQuery!.SetValue(message.Address, [values[name]]);
                    Console.WriteLine($"Game: received {message.Address} {values[name]}");
                }
            }
        }
    }

    private async Task SendAsync(IReadOnlyList<OscMessage> messages)
    {
        using var stream = new MemoryStream();
        if (messages.Count == 1)
            messages[0].Serialize(stream);
        else
            OscMessage.SerializeBundle(stream, messages);
        foreach (var target in Targets())
        {
            try
            {
                await _socket.SendAsync(stream.ToArray(), target);
            }
            catch (SocketException)
            {
            }
        }
    }

    /// <summary>
    /// Wears the avatar: writes its OSC config, updates the OSCQuery tree, sends /avatar/change and
    /// then, as the game does once the avatar has loaded, every parameter's value.
    /// </summary>
    public async Task ChangeAvatarAsync(string id)
    {
        var avatar = settings.Avatars[id];
        lock (_syncRoot)
        {
            foreach (var name in _values.Keys)
                _oscQuery!.RemoveEndpoint("/avatar/parameters/" + name);
            _values.Clear();
            foreach (var (name, type) in avatar.Parameters)
            {
                _values[name] = type switch { "Bool" => false, "Int" => 0, "Float" => 0f, _ => throw new FormatException($"Unknown parameter type {type}") };
                AddEndpoint(name, _values[name]);
            }
            _avatar = id;
            _oscQuery!.SetValue("/avatar/change", [id]);
        }
        WriteConfig(id, avatar);
        Console.WriteLine($"Game: wearing {avatar.Name} ({id})");

        await SendAsync([OscMessage.Create("/avatar/change", id)]);
        await Task.Delay(500);
        await SendAsync(_values.Select(x => OscMessage.Create("/avatar/parameters/" + x.Key, x.Value)).ToList());
    }

    private void AddEndpoint(string name, object value)
    {
        var path = "/avatar/parameters/" + name;
        switch (value)
        {
            case bool: _oscQuery!.AddEndpoint<bool>(path, Attributes.AccessValues.ReadWrite, [value]); break;
            case int: _oscQuery!.AddEndpoint<int>(path, Attributes.AccessValues.ReadWrite, [value]); break;
            default: _oscQuery!.AddEndpoint<float>(path, Attributes.AccessValues.ReadWrite, [value]); break;
        }
    }

    private void WriteConfig(string id, AvatarSettings avatar)
    {
        var folder = Path.GetFullPath(Environment.ExpandEnvironmentVariables($"%AppData%/../LocalLow/VRChat/VRChat/OSC/{settings.UserId}/Avatars"));
        Directory.CreateDirectory(folder);
        var config = new
        {
            id,
            name = avatar.Name,
            hash = id.GetHashCode(),
            parameters = avatar.Parameters.Select(x => new
            {
                name = x.Key,
                input = new { address = "/avatar/parameters/" + x.Key, type = x.Value },
                output = new { address = "/avatar/parameters/" + x.Key, type = x.Value },
            }),
        };
        // This file is rewritten on every avatar change, whereas VRChat writes it only when none
        // exists yet, so edits to an existing config survive there.
        File.WriteAllText(Path.Join(folder, $"{id}.json"), JsonSerializer.Serialize(config));
    }

    /// <summary>
    /// Sets parameters of the worn avatar and sends them, several at once as one bundle.
    /// </summary>
    public async Task SetAsync(IReadOnlyList<(string Name, string Value)> values)
    {
        var messages = new List<OscMessage>();
        lock (_syncRoot)
        {
            if (_avatar is null)
                throw new ArgumentException("No avatar is worn: avatar <id> first");
            foreach (var (name, text) in values)
            {
                _values[name] = _values[name] switch
                {
                    bool => bool.Parse(text),
                    int => int.Parse(text, CultureInfo.InvariantCulture),
                    _ => (object)float.Parse(text, CultureInfo.InvariantCulture),
                };
                _oscQuery!.SetValue("/avatar/parameters/" + name, [_values[name]]);
                messages.Add(OscMessage.Create("/avatar/parameters/" + name, _values[name]));
            }
        }
        await SendAsync(messages);
    }

    public void Show()
    {
        lock (_syncRoot)
            foreach (var (name, value) in _values)
                Console.WriteLine($"  {name} = {value}");
    }

    public void Dispose()
    {
        _oscQuery?.Dispose();
        _socket.Dispose();
    }
}
