using System.ComponentModel.DataAnnotations;

namespace Zenvolin.VRC.OSCLink.App.Data.Settings;

/// <summary>
/// A key-value row whose key is the primary key, limited to 100 characters.
/// </summary>
public class UserPreference
{
    /// <summary>
    /// Unique key
    /// </summary>
    [StringLength(100), Key]
    public required string Key { get; init; }

    /// <summary>
    /// Value of the setting
    /// </summary>
    public string? Value { get; set; }
}
