using Microsoft.Extensions.Options;
using Zenvolin.VRC.OSCLink.App.Common;
using Zenvolin.VRC.OSCLink.Api;
using Zenvolin.VRC.OSCLink.Razor.Services;
using System.Collections.Concurrent;
using System.IO;
using Zenvolin.DependencyInjection.Extensions;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Unity;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using VRC.OSCQuery;

namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

/// <summary>
/// Service responsible for syncing state between local VRC and remote apps
/// </summary>
[Scoped]
public class StateSyncService : IAsyncDisposable
{
    public StateSyncService(
        ILogger<StateSyncService> logger,
        IOptionsSnapshot<OscConfiguration> oscConfig,
        OscDiscoveryService discovery,
        OscRecvService receiver,
        OscSendService sender,
        StateHubClient stateClient,
        StateApiClient stateApi)
    {
        _logger = logger;
        _oscConfig = oscConfig;
        _discovery = discovery;
        _receiver = receiver;
        _sender = sender;
        _stateClient = stateClient;
        _stateApi = stateApi;
        AvatarId = new AsyncObservable<string?>(null);
    }

    private readonly ILogger<StateSyncService> _logger;
    private readonly IOptionsSnapshot<OscConfiguration> _oscConfig;

    private readonly OscDiscoveryService _discovery;
    private readonly OscRecvService _receiver;
    private readonly OscSendService _sender;
    private readonly StateHubClient _stateClient;
    private readonly StateApiClient _stateApi;

    private bool _disposed;
    private List<Regex> syncBlacklist = [];
    /// <summary>
    /// Concurrent, as OSC messages and the hub's writes check addresses on different threads.
    /// </summary>
    private ConcurrentDictionary<string, bool> syncBlacklistLookup = [];

    /// <summary>
    /// ID of the avatar currently equipped in VRC
    /// </summary>
    public AsyncObservable<string?> AvatarId { get; }

    /// <inheritdoc cref="StateHubClient"/>
    public StateHubClient StateClient => _stateClient;

    /// <summary>
    /// Starts the service background process
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Initialize and create the session before subscribing, because the sync handlers push
        // state and menus to _stateClient.Session.
        await _stateClient.InitializeAsync(cancellationToken);
        await _stateClient.CreateSession();
        _stateClient.StatePropertyUpdated += OnStateParameterWritten;

        // Sync the OSCQuery tree whenever VRC is discovered
        _discovery.VrchatOscQuery.SubscribeAndInvoke(OnVrcOscqDiscovered);

        // Sync received messages to VR apps
        _receiver.Received += OnOscMessageReceived;

        // Wait for a new avatar and upload avatar configs
        _receiver.RegisterListener("/avatar/change", OscEndpointListenerScope.Node, OnAvatarChanged);

        // Setup blacklist
        syncBlacklist = _oscConfig.Value.SyncBlacklist.EmptyIfNull().Select(static x => new Regex(x, RegexOptions.Compiled)).ToList();
        // Cached answers depend on the current patterns, so the lookup must be emptied whenever
        // syncBlacklist is rebuilt.
        syncBlacklistLookup = [];
    }

    /// <summary>
    /// Event handler invoked whenever the load balancer writes a new parameter
    /// </summary>
    private async void OnStateParameterWritten(StatePropertyUpdateModel model, StatePropertyUpdateType _)
    {
        // This is async void, so an exception escaping it would not reach any caller. Every
        // failure must be caught here.
        try
        {
            // Ignore read operations
            if (!model.Write)
                return;

            // Client may require explicit OSC REQUEST before property is available
            if (model.Value == null)
                return;

            // Ignore blacklisted properties
            if (IsBlacklisted(model.Path))
                return;

            // Send value to VRC, bypassing load balancer to avoid loops
            await _sender.SendAsync(OscMessage.Create(model.Path, model.Value));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unhandled exception during state parameter update");
        }
    }

    /// <summary>
    /// Event handler invoked whenever some parameter was received from VRC
    /// </summary>
    private async void OnOscMessageReceived(OscMessage message)
    {
        // Unlike the other handlers, a failure here also disposes the state client instead of only
        // logging.
        try
        {
            // Ignore blacklisted properties
            if (IsBlacklisted(message.Address))
                return;

            // The type tags are joined into one string, so types ['i','f'] become "if". Value
            // carries the raw argument array.
            await _stateClient.UpdateStateProperty(new StatePropertyUpdateModel
            {
                Path = message.Address,
                OscType = new string(message.Types),
                Value = message.Arguments,
            });
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Unhandled exception after receiving OSC message. Disposing state client");
            await _stateClient.DisposeAsync();
        }
    }

    /// <summary>
    /// Event handler invoked whenever the worn avatar changes
    /// </summary>
    private async void OnAvatarChanged(OscMessage message)
    {
        try
        {
            // With no discovered OSCQuery service, fall back to the avatar's saved config file,
            // keyed by the id in the message.
            var tree = _discovery.VrchatOscQuery.Value;
            if (tree is null)
            {
                _logger.LogInformation("{reason}: Syncing VRC OSCQ tree", "Avatar changed (reading from config)");
                await SyncConfigAsync(message);
                return;
            }

            _logger.LogInformation("{reason}: Syncing VRC OSCQ tree", "Avatar changed");

            await SyncTreeAsync(tree);
        }
        catch (HttpRequestException ex) when (ex.Message.Contains("No connection could be made because the target machine actively refused it"))
        {
            // The filter matches on message text, so only this exact wording lands here. Clearing
            // the value makes later avatar changes read from config until the service is
            // discovered again.
            _logger.LogWarning(ex, "Connection refused while attempting to sync OSCQ tree. VRChat may have restarted since. Clearing discovered VRC OSCQ...");
            _discovery.VrchatOscQuery.Value = null;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Unhandled exception after attempting to sync OSCQ tree");
        }
    }

    /// <summary>
    /// Handler invoked whenever a new VRC OSCQueryService is detected
    /// </summary>
    private async void OnVrcOscqDiscovered(object? _, ValueChangedEventArgs<OSCQueryServiceProfile?> e)
    {
        try
        {
            // SubscribeAndInvoke and the clearing in OnAvatarChanged both deliver null, which
            // means no service.
            var service = e.Value;
            if (service is null)
                return;

            _logger.LogInformation("{reason}: Syncing VRC OSQ tree", "Initial discovery");

            await SyncTreeAsync(service);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unhandled exception on VRC OSCQ discovery");
        }
    }

    /// <summary>
    /// Sync state from configuration json
    /// </summary>
    private async Task SyncConfigAsync(OscMessage message)
    {
        // Null when there is no argument or it is not a string. More than one argument makes
        // SingleOrDefault throw.
        var avatarId = message.Arguments.SingleOrDefault() as string;
        var config = await ReadAvatarConfigAsync(avatarId);

        if (config is null)
        {
            _logger.LogWarning("Failed to load OSC config for avatar {avatar}", avatarId);
            return;
        }

        var state = StateFromConfig(config);

        StripBlacklistedProperties(state);

        await UpdateState(state, avatarId);
        // The state update carries HasMenu, and the menu itself follows.
        await UploadMenuAsync(avatarId);
    }

    /// <summary>
    /// Sync state from OSCQuery tree. Only to be used for HTTP-based sync mode
    /// </summary>
    private async Task SyncTreeAsync(OSCQueryServiceProfile service)
    {
        using var http = new HttpClient();
        http.BaseAddress = new($"http://{service.address}:{service.port}/");

        // Retrieve VRC OSCQuery tree
        OSCQueryRootNode tree;
        // Only a 404 is retried, once a second, with no limit. Any other failure propagates to the
        // caller, such as the refused connection handled in OnAvatarChanged.
        while (true)
        {
            try
            {
                tree = OSCQueryRootNode.FromString(await http.GetStringAsync("/"));
                break;
            }
            catch (HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                _logger.LogWarning("Received 404, retrying in 1 second...");
                await Task.Delay(1_000);
            }
        }

        // ToDictionary throws ArgumentException if two nodes yield the same path.
        var properties = EnumerateTree(tree).ToDictionary();
        var state = new StateModel
        {
            Properties = properties,
        };

        var avatarIdNode = tree.GetNodeWithPath("/avatar/change");
        var avatarId = avatarIdNode?.Value.FirstOrDefault() as string;

        if (await ReadAvatarConfigAsync(avatarId) is { } config)
        {
            // Set avatar name from config. /avatar/name does not have a type constraint, so can contain anything
            state.AvatarName = config.Name;
        }

        // This runs after the config name, so a string value on /avatar/name takes precedence over
        // it.
        var nameNode = tree.GetNodeWithPath("/avatar/name");
        var name = nameNode?.Value.FirstOrDefault() as string;

        if (name is not null)
        {
            state.AvatarName = name;
        }

        StripBlacklistedProperties(state);

        // This runs after stripping, so a blacklisted typing entry is never re-added.
        if (state.Properties.TryGetValue("/chatbox/typing", out var p))
        {
            // Fix malformed parameter on startup
            p.OscType = "T";
        }

        await UpdateState(state, avatarId);
        await UploadMenuAsync(avatarId);
    }

    private async Task UpdateState(StateModel state, string? avatarId)
    {
        var update = new StateUpdateModel
        {
            State = state,
            AvatarId = avatarId,
            HasMenu = HasAvatarMenu(avatarId),
        };

        await _stateClient.UpdateStateAsync(update);
    }

    /// <summary>
    /// Upload menu
    /// </summary>
    private async Task UploadMenuAsync(string? avatarId, CancellationToken cancellationToken = default)
    {
        // Menu and AvatarId are assigned even when no menu exists, so the previous avatar's menu
        // is replaced with null.
        var menu = ReadAvatarMenu(avatarId);
        StateClient.Menu.Value = menu;
        AvatarId.Value = avatarId;

        if (menu is null)
            return;

        await _stateApi.UploadMenuAsync(_stateClient.Session.Id, menu, cancellationToken);
    }

    private bool IsBlacklisted(string address)
    {
        if (syncBlacklistLookup.TryGetValue(address, out bool value))
            return value;

        // Patterns are unanchored, so "Foo" blocks every address containing "Foo". Each distinct
        // address is matched once and then cached.
        return syncBlacklistLookup[address] = syncBlacklist.Any(item => item.IsMatch(address));
    }

    private void StripBlacklistedProperties(StateModel state)
    {
        // The keys are snapshotted with ToList because removing entries while enumerating Keys
        // would throw.
        foreach (var key in state.Properties.Keys.Where(IsBlacklisted).ToList())
        {
            state.Properties.Remove(key);
        }
    }

    /// <summary>
    /// Recursively enumerates all nodes in the tree, yielding a state update that is as accurate as
    /// can be achieved without interacting with VRChat's OSC server directly
    /// </summary>
    private static IEnumerable<KeyValuePair<string, StatePropertyModel>> EnumerateTree(OSCQueryNode node)
    {
        // Node must be addressable, readable or writable
        if (node.FullPath is { } path && (node is { Value.Length: > 0 } || node.HasReadAccess || node.HasWriteAccess))
        {
            // Access is a bit sum, read = 1 and write = 2. Both give 3, ReadWrite. A node with a
            // value but neither access maps to None.
            var state = new StatePropertyModel
            {
                // Apps do not need to know about the type or range, only access
                Description = null,

                // Client may fetch the value itself via OSC request
                Value = null,
                OscType = node.OscType,
                Access = ((node.HasReadAccess ? 1 : 0) + (node.HasWriteAccess ? 2 : 0)) switch
                {
                    1 => StatePropertyAccess.Read,
                    2 => StatePropertyAccess.Write,
                    3 => StatePropertyAccess.ReadWrite,
                    _ => StatePropertyAccess.None,
                },

                // Apps don't need to know about this
                RawAccess = (int)node.Access,
            };

            yield return new(path, state);
        }

        // A null Contents is treated as no children. Recursion depth equals tree depth.
        foreach (var content in node.Contents?.Values.EmptyIfNull() ?? [])
        {
            // Enumerate all child nodes as well
            foreach (var pair in EnumerateTree(content))
                yield return pair;
        }
    }

    /// <summary>
    /// Attempt to read OSC configuration for the specified avatar
    /// </summary>
    private static async Task<AvatarConfig?> ReadAvatarConfigAsync(string? avatarId)
    {
        // A null id has no config. This is also the case when /avatar/change carried no string.
        if (avatarId is null)
            return null;

        // Expanding %AppData% gives the Roaming folder. GetFullPath resolves "..", so
        // "...\AppData\Roaming/../LocalLow/VRChat/VRChat/OSC" becomes
        // "...\AppData\LocalLow\VRChat\VRChat\OSC". A missing folder makes GetFiles throw.
        var fullPath = Path.GetFullPath(Environment.ExpandEnvironmentVariables(@"%AppData%/../LocalLow/VRChat/VRChat/OSC"));
        if (!Directory.Exists(fullPath))
            return null;
        // All subfolders are searched, and the first file found wins if several share the id.
        var configPath = Directory.GetFiles(fullPath, $"{avatarId}.json", SearchOption.AllDirectories).FirstOrDefault();

        if (configPath is null)
            return null;

        await using var stream = File.OpenRead(configPath);
        using var reader = new StreamReader(stream);
        var config = JsonSerializer.Deserialize<AvatarConfig>(await reader.ReadToEndAsync());

        // FormKC folds compatibility characters, so full-width "ＡＢ" becomes "AB".
        if (config != null)
            config.Name = config.Name.Normalize(NormalizationForm.FormKC);

        return config;
    }

    /// <summary>
    /// Create state from custom avatar config
    /// </summary>
    private static StateModel StateFromConfig(AvatarConfig config)
    {
        var state = new StateModel
        {
            AvatarName = config.Name,
        };

        // Entries with neither input nor output are skipped.
        foreach (var param in config.Parameters.Where(x => x.IsValid))
        {
            var address = param.Address;
            var type = param.Type.Value;

            // A repeated address overwrites the earlier entry. Any type other than Bool or Int is
            // sent as float "f".
            state.Properties[address] = new StatePropertyModel
            {
                Description = null,
                OscType = type switch
                {
                    AvatarParameterType.Bool => "T",
                    AvatarParameterType.Int => "i",
                    _ => "f",
                },
                Access = (param.Input, param.Output) switch
                {
                    (not null, not null) => StatePropertyAccess.ReadWrite,
                    (null, not null) => StatePropertyAccess.Read,
                    (not null, null) => StatePropertyAccess.Write,
                    _ => StatePropertyAccess.None,
                },
                Value = type switch
                {
                    AvatarParameterType.Bool => [false],
                    AvatarParameterType.Int => [0],
                    _ => [0f],
                },
            };
        }

        return state;
    }

    /// <summary>
    /// Check if custom menu exists
    /// </summary>
    private static bool HasAvatarMenu(string? avatarId)
        => File.Exists(Path.Join(Constants.UserDataFolder, $"Menus/{avatarId}.json"));

    /// <summary>
    /// Attempt to read the custom menu for the specified avatar
    /// </summary>
    private static MenuDescriptor? ReadAvatarMenu(string? avatarId)
    {
        // Both null and empty ids count as having no menu.
        if (avatarId.IsNullOrEmpty())
            return null;

        var fullPath = Path.Join(Constants.UserDataFolder, $"Menus/{avatarId}.json");

        if (!File.Exists(fullPath))
            return null;

        using var stream = File.OpenRead(fullPath);
        // Returns null for a literal JSON null. Malformed JSON throws.
        return JsonSerializer.Deserialize<MenuDescriptor>(stream);
    }

    public async ValueTask DisposeAsync()
    {
        // Repeat calls are no-ops, so the state client is disposed at most once from here.
        if (_disposed)
            return;

        _disposed = true;

        await _stateClient.DisposeAsync();
    }
}
