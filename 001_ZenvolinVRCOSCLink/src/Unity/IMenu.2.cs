/*
 * Menu with an id and an optional, possibly null, control list.
 */
namespace Zenvolin.VRC.OSCLink.Unity;

public interface IMenu
{
    public string Id { get; }
    public IReadOnlyList<IMenuControl>? Controls { get; }
}
