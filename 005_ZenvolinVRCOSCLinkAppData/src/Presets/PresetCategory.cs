using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Zenvolin.VRC.OSCLink.App.Data.Common;

namespace Zenvolin.VRC.OSCLink.App.Data.Presets;

/// <summary>
/// Category of grouping for presets.
/// Functions like a folder in the menu system.
/// </summary>
public class PresetCategory : IdDomain, IPresetItem
{
    public int Order { get; set; }

    /// <summary>
    /// Name of the category
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Avatar this category belongs to
    /// </summary>
    public required Avatar Avatar { get; set; }

    /// <summary>
    /// Settings for this category
    /// </summary>
    [Required]
    public PresetSettings Settings { get; set; }

    /// <summary>
    /// Categories under this category
    /// </summary>
    public ICollection<PresetCategory> SubCategories { get; set; } = new List<PresetCategory>();

    /// <summary>
    /// The parent folder, which is null for a top-level category.
    /// </summary>
    public int? CategoryId { get; set; }
    public PresetCategory? Category { get; set; }

    /// <summary>
    /// Presets under this category
    /// </summary>
    public ICollection<Preset> Presets { get; set; } = new List<Preset>();


    private sealed class Builder : IEntityTypeConfiguration<PresetCategory>
    {
        public void Configure(EntityTypeBuilder<PresetCategory> builder)
        {
            // One-to-one with its settings. The foreign key SettingsId sits on the category table
            // as a shadow property.
            builder.HasOne(x => x.Settings)
                .WithOne(x => x.Category)
                .HasForeignKey<PresetCategory>("SettingsId");

            // This self-reference forms the folder tree, so deleting a category also deletes its
            // subcategories, all the way down.
            builder.HasOne(x => x.Category)
                .WithMany(x => x.SubCategories)
                .OnDelete(DeleteBehavior.Cascade);

            // Deleting a category deletes the presets inside it instead of only unlinking them.
            builder.HasMany(x => x.Presets)
                .WithOne(x => x.Category)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
