namespace Zenvolin.VRC.OSCLink.App.Data.Common;

/// <summary>
/// Base of the entities keyed by a generated integer id.
/// </summary>
public abstract class IdDomain
{
    public int Id { get; set; }
}
