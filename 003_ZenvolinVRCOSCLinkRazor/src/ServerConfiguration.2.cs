using System.Diagnostics.CodeAnalysis;

namespace Zenvolin.VRC.OSCLink.Razor;

/// <summary>
/// Client configuration that is stored server side
/// </summary>
public record ServerConfiguration
{
    /// <summary>
    /// Base server endpoint
    /// </summary>
    public required string ServerAddress { get => _ep; set => _ep = value; }
    /// <summary>
    /// The null! value lasts only until construction, because required forces callers to set
    /// ServerAddress.
    /// </summary>
    string _ep = null!;
}
