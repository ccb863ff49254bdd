namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Higher-level information about a session.
/// </summary>
public record SessionModel
{
    /// <summary>
    /// Identifier used to join the session.
    /// </summary>
    public required string Id { get; set; }

    /// <summary>
    /// Must be set when the session is created; there is no default.
    /// </summary>
    public required StateModel State { get; set; }
}
