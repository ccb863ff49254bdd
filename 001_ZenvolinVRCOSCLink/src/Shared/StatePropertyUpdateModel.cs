using System.Diagnostics.CodeAnalysis;

namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// A single state property update, either client or server-sent.
/// </summary>
/// <remarks>
/// Protected copy constructor is required to be generated, is not intended to be used directly.
/// </remarks>
public record StatePropertyUpdateModel : IStatePropertyValue
{
    /// <summary>
    /// DeserializeValue falls back to this path as the name in its error log.
    /// </summary>
    public required string Path         { get; set; }
    public required string OscType      { get; set; }
    /// <summary>
    /// Each element is decoded with the type tag at the same index in OscType.
    /// </summary>
    public required object[] Value      { get; set; }
    public bool Write                   { get; set; }
}
