/*
 * Holds one layout flag, ShowTopRow, which can be set after construction.
 */
namespace Zenvolin.VRC.OSCLink.Razor.Services;

public record LayoutOptions
{
	public bool ShowTopRow { get; set; }
}
