namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// A state property value together with its OSC type tags.
/// </summary>
public interface IStatePropertyValue
{
    /// <summary>
    /// One OSC type tag character per element of Value, matched by index.
    /// </summary>
    string OscType { get; set; }
    object[] Value { get; set; }
}
