using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Extensions;

namespace Zenvolin.VRC.OSCLink.App.Data.Presets;

/// <summary>
/// Preset of input values that can be used on VRChat avatars.
/// Includes them in the menu that works with OSC.
/// </summary>
public class Preset : IdDomain, IPresetItem
{
    public int Order { get; set; }

    /// <summary>
    /// Name of the Preset
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Avatar the preset belongs to
    /// </summary>
    public required Avatar Avatar { get; set; }

    /// <summary>
    /// Null when the preset is not inside a category.
    /// </summary>
    public int? CategoryId { get; set; }
    public PresetCategory? Category { get; set; }

    /// <summary>
    /// List of parameters for this preset
    /// </summary>
    /// <remarks>
    /// EfCore is configured to magically serialize this list to and from the database
    /// </remarks>
    public List<PresetParameter> Parameters { get; set; } = [];


    /// <summary>
    /// This private nested configuration is found by ApplyConfigurationsFromAssembly in
    /// AppDbContext.
    /// </summary>
    private sealed class Builder : IEntityTypeConfiguration<Preset>
    {
        public void Configure(EntityTypeBuilder<Preset> builder)
        {
            // The whole parameter list, including each parameter's menus, is stored as one JSON
            // column rather than as separate rows.
            builder.Property(x => x.Parameters).HasJsonConversion();
        }
    }
}
