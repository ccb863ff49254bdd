namespace Zenvolin.Utilities.Json;

/// <summary>
/// Provides a non-strict way to identify a content.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class JsonContentAttribute : Attribute
{
    /// <summary>
    /// When null, the stored content type name falls back to the type's full display name.
    /// </summary>
    public string? Identifier { get; set; }
}
