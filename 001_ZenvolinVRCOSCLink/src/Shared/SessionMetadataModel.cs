namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Additional information about a session and its owner.
/// </summary>
public class SessionMetadataModel
{
    /// <summary>
    /// May be null, so callers must cope with a session that has no avatar id.
    /// </summary>
    public string? AvatarId { get; set; }
}
