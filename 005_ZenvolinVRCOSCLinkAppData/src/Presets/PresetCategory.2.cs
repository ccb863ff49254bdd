using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Extensions;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Zenvolin.VRC.OSCLink.App.Data.Presets;

/// <summary>
/// A category containing other categories and/or presets.
/// </summary>
public record PresetCategory : IdDomain, IPresetItem
{
    private sealed class Builder : IEntityTypeConfiguration<PresetCategory>
    {
        /// <summary>
        /// Both parent links are optional, since top-level items have a null CategoryId. Cascade is
        /// therefore set explicitly, because the optional default would not delete children along
        /// with their category.
        /// </summary>
        public void Configure(EntityTypeBuilder<PresetCategory> builder)
        {
            // SettingsId is a shadow foreign key on the category, making the category the
            // dependent side. With Settings marked [Required], that key is non-nullable, and
            // deleting a PresetSettings row cascades to its category.
            builder.HasOne(x => x.Settings).WithOne(x => x.Category).HasForeignKey<PresetCategory>("SettingsId");

            // Map sub-categories
            builder.HasOne(x => x.Category).WithMany(x => x.SubCategories).OnDelete(DeleteBehavior.Cascade);

            // Map presets
            builder.HasMany(x => x.Presets).WithOne(x => x.Category).OnDelete(DeleteBehavior.Cascade);
        }
    }

    /// <summary>
    /// The ordering of this category relative to other items nested in the same category.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Gets or sets a user-provided display name for this object.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the avatar this category is for.
    /// </summary>
    public required Avatar Avatar { get; set; }

    /// <summary>
    /// Settings this category uses for its OSC connection and default parameters.
    /// </summary>
    [Required]
    public PresetSettings Settings { get; set; } = null!;

    /// <summary>
    /// The ID of the parent category containing this category.
    /// </summary>
    public int? CategoryId { get; set; }

    /// <summary>
    /// The parent category containing this category.
    /// </summary>
    public PresetCategory? Category { get; set; }

    /// <summary>
    /// Sub-categories contained within this category.
    /// </summary>
    public ICollection<PresetCategory> SubCategories { get; set; } = [];

    /// <summary>
    /// Presets contained within this category.
    /// </summary>
    public ICollection<Preset> Presets { get; set; } = [];
}
