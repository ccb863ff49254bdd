/*
 * Property value as an OSC type string plus matching value array.
 */
namespace Zenvolin.VRC.OSCLink.Shared;

public interface IStatePropertyValue
{
    public string? OscType { get; set; }
    public object?[] Value { get; set; }
}
