namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Contains a snapshot of the current state.
/// </summary>
public record StateUpdateModel
{
    /// <summary>
    /// Snapshot of the current state.
    /// </summary>
    public StateModel State { get; set; }

    public string AvatarId { get; set; }

    /// <summary>
    /// Left false when the payload omits it.
    /// </summary>
    public bool HasMenu { get; set; }
}
