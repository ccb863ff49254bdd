using System.Text.Json;
using System.Text.Json.Serialization;

namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

/// <summary>
/// Represents a VRChat avatar parameter with its name, type, and value.
/// </summary>
public readonly record struct AvatarParameter
{
    /// <summary>
    /// The parameter's full OSC address (e.g. /avatar/parameters/VRCEmote)
    /// </summary>
    public required string Name { get; init; }
    /// <summary>
    /// Tells how Value should be read.
    /// </summary>
    public required AvatarParameterType Type { get; init; }
    public required object? Value { get; init; }
}
