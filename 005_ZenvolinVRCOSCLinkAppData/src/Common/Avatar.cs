namespace Zenvolin.VRC.OSCLink.App.Data.Common;

/// <summary>
/// An avatar of the game, keyed by its id (<c>avtr_…</c>); presets, folders and settings belong to one.
/// </summary>
public class Avatar(string id)
{
    public string Id { get; set; } = id;
}
