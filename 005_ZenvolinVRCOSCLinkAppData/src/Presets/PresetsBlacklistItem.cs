using Zenvolin.Utilities;

namespace Zenvolin.VRC.OSCLink.App.Data.Presets;

/// <summary>
/// Serialized as JSON inside PresetSettings.Blacklist, so renaming these properties changes the
/// stored format.
/// </summary>
public record PresetsBlacklistItem
{
    public PresetBlacklistItemType Type { get; set; }
    public string Expression { get; set; } = "";

    /// <summary>
    /// Test if the text matches the filter based on the settings.
    /// </summary>
    /// <param name="text">Text to test</param>
    /// <returns>True if the text is blacklisted by the settings</returns>
    public bool Match(string text)
    {
        return text.Like(Expression);
    }
}
