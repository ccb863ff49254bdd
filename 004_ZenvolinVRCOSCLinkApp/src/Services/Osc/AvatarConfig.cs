using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

/// <summary>
/// Custom OSC avatar configuration
/// </summary>
/// <remarks>
/// Reference: https://docs.vrchat.com/docs/osc-as-input-controller#create-configuration-file
/// </remarks>
public record AvatarConfig
{
    /// <summary>
    /// Unique name used to match avatar to config
    /// </summary>
    /// <remarks>
    /// VRC uses the avatar ID, e.g. /avatar/change "avtr_{guid}"
    /// </remarks>
    [JsonPropertyName("id")]
    public required string Id { get; set; }

    /// <summary>
    /// Friendly name of the avatar
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    /// <summary>
    /// Read from the file but not used when syncing state.
    /// </summary>
    [JsonPropertyName("hash")]
    public required int Hash { get; set; }

    [JsonPropertyName("parameters")]
    public required List<AvatarConfigParameter> Parameters { get; set; }
}

/// <summary>
/// Custom OSC avatar parameter configuration
/// </summary>
public record AvatarConfigParameter
{
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    /// <summary>
    /// Present when VRC accepts values for this parameter, which gives apps write access.
    /// </summary>
    [JsonPropertyName("input")]
    public AvatarConfigParameterAddress? Input { get; set; }

    /// <summary>
    /// Present when VRC reports this parameter, which gives apps read access.
    /// </summary>
    [JsonPropertyName("output")]
    public AvatarConfigParameterAddress? Output { get; set; }

    /// <summary>
    /// The input address is preferred, and the output address is used only when there is no input.
    /// </summary>
    [JsonIgnore]
    public string? Address => Input?.Address ?? Output?.Address;

    [JsonIgnore]
    public AvatarParameterType? Type => Input?.Type ?? Output?.Type;

    /// <summary>
    /// A parameter is usable when it has an input or an output.
    /// </summary>
    [JsonIgnore]
    [MemberNotNullWhen(true, nameof(Address), nameof(Type))]
    public bool IsValid => Input is not null || Output is not null;
}

/// <summary>
/// One direction of an avatar parameter in the game's OSC config: its address and value type.
/// </summary>
public record AvatarConfigParameterAddress
{
    [JsonPropertyName("address")]
    public required string Address { get; set; }

    [JsonPropertyName("type")]
    public required AvatarParameterType Type { get; set; }
}
