/*
 * Avatar parameter value types, written to and read from JSON by name rather than number.
 */
using System.Text.Json.Serialization;

namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

[JsonConverter(typeof(JsonStringEnumConverter<AvatarParameterType>))]
public enum AvatarParameterType : int
{
    Bool,
    Int,
    Float
}
