/*
 * Holds session metadata, which here is only an avatar identifier that may be null.
 */
namespace Zenvolin.VRC.OSCLink.Shared;
public class SessionMetadataModel
{
    public string? AvatarId { get; set; }
}
