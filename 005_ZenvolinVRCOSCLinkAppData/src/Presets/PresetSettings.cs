using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Extensions;

namespace Zenvolin.VRC.OSCLink.App.Data.Presets;

/// <summary>
/// Settings that adjust the behavior of the presets
/// </summary>
/// <remarks>
/// This model reflects what directory the settings apply to:
/// - null/null: global settings
/// - avatar:    avatar specific settings
/// - category:  category specific settings
/// </remarks>
public class PresetSettings : IdDomain
{
    public Avatar? Avatar { get; set; }
    public PresetCategory? Category { get; set; }

    public List<PresetsBlacklistItem> Blacklist { get; set; } = [];
    public bool Whitelist { get; set; } = false;

    // Extra helpers
    public bool IsGlobal => Avatar is null && Category is null;
    public bool IsAvatar => Avatar is not null && Category is null;
    public bool IsFolder => Avatar is not null && Category is not null;



    /// <summary>
    /// Test if the text matches the filter based on the settings.
    /// </summary>
    /// <param name="text">Text to test</param>
    /// <returns>True if the text is allowed by the settings blacklist</returns>
    public bool FilterBlacklist(string text)
    {
        // Text is allowed only when no blacklist entry matches it, so an empty blacklist allows
        // everything.
        return Blacklist.All(x => !x.Match(text));
    }


    private sealed class Builder : IEntityTypeConfiguration<PresetSettings>
    {
        public void Configure(EntityTypeBuilder<PresetSettings> builder)
        {
            // The blacklist is stored as a JSON column, not as a separate table.
            builder.Property(x => x.Blacklist).HasJsonConversion();
        }
    }
}
