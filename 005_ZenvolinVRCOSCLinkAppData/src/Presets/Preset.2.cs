using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Extensions;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace Zenvolin.VRC.OSCLink.App.Data.Presets;

/// <summary>
/// Represents a collection of parameter values for an avatar.
/// </summary>
public record Preset : IdDomain, IPresetItem
{
    private sealed class Builder : IEntityTypeConfiguration<Preset>
    {
        /// <summary>
        /// Only the JSON conversion is configured here; the Category relationship is mapped from
        /// the PresetCategory side.
        /// </summary>
        public void Configure(EntityTypeBuilder<Preset> builder)
        {
            // The whole parameter list, menus included, is stored as JSON in one column. So
            // PresetParameter and PresetParameterMenu get no tables or keys of their own, and
            // renaming their members changes the stored format.
            builder.Property(x => x.Parameters).HasJsonConversion();
        }
    }

    /// <summary>
    /// The ordering of this preset relative to other presets nested in the same category.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Gets or sets a user-provided display name for this object.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the avatar these parameters are for.
    /// </summary>
    public required Avatar Avatar { get; set; }

    /// <summary>
    /// Gets or sets the parameter values stored in this preset.
    /// </summary>
    public List<PresetParameter> Parameters { get; set; } = [];

    /// <summary>
    /// The ID of the <see cref="PresetCategory"/> containing this preset.
    /// </summary>
    public int? CategoryId { get; set; }

    /// <summary>
    /// The category containing this preset.
    /// </summary>
    public PresetCategory? Category { get; set; }
}

/// <summary>
/// One named value inside a preset's JSON list. A parameter can be reachable from several menus.
/// </summary>
public record PresetParameter
{
    public required string Name { get; set; }

    public float Value { get; set; }

    /// <summary>
    /// For recovering the menu-state of a preset.
    /// </summary>
    public List<PresetParameterMenu> Menus { get; set; } = [];
}

public record PresetParameterMenu
{
    /// <summary>
    /// The path of the sub-menu this parameter belongs to.
    /// </summary>
    public required List<string> Path { get; set; }

    /// <summary>
    /// The IParameterItemSub this parameter belongs to.
    /// </summary>
    public int? SubParam { get; set; }
}
