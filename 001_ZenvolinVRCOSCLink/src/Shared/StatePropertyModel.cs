namespace Zenvolin.VRC.OSCLink.Shared;

public record StatePropertyModel : IStatePropertyValue
{
    /// <summary>
    /// Required, so it must be set explicitly, but null is allowed.
    /// </summary>
    public required string? Description { get; set; }

    /// <summary>
    /// Property type. E.g. <c>i</c> for signed 32-bit integer or <c>f</c> for 32-bit float.
    /// In-line with OSC specification it will be recited as <see cref="object"/>.
    /// </summary>
    public required string OscType { get; set; }

    /// <summary>
    /// Describes whether the property is read-only, write-only, or both.
    /// </summary>
    public required StatePropertyAccess Access { get; set; }

    /// <summary>
    /// Holds the OSC arguments. Record equality compares this array by reference, not by its
    /// contents.
    /// </summary>
    public required object[] Value { get; set; }

    /// <summary>
    /// The access value as the source reported it.
    /// </summary>
    public int RawAccess { get; set; }
}
