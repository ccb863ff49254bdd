/*
 * Exposes the app's SQLite-backed sets for avatars, presets, preset categories, preset settings
 * and user preferences, and builds its model from configuration classes in its own assembly.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.App.Data.Settings;

namespace Zenvolin.VRC.OSCLink.App.Data;

public class AppDbContext(DbContextOptions options) : DbContext(options)
{
    public DbSet<Avatar>           Avatars           { get; set; }
    public DbSet<Preset>           Presets           { get; set; }
    public DbSet<PresetCategory>   PresetCategories  { get; set; }
    
    public DbSet<PresetSettings>   PresetSettings    { get; set; }
    public DbSet<UserPreference>   UserPrefs         { get; set; }

    [SuppressMessage("Roslynator", "RCS1046:Asynchronous method name should end with \'Async\'.", Justification = "Overriding DbContext method.")]
    protected override void OnModelCreating(ModelBuilder builder)
    {
        // Picks up every IEntityTypeConfiguration in this assembly, so new entity mappings apply
        // without editing this method.
        builder.ApplyConfigurationsFromAssembly(typeof(AppDbContext).Assembly);
    }
}
