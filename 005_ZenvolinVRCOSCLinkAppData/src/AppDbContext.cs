/*
 * Entity Framework Core context for the app's SQLite data, with one set per stored entity type.
 */
using Microsoft.EntityFrameworkCore;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.App.Data.Settings;

namespace Zenvolin.VRC.OSCLink.App.Data;

public class AppDbContext(DbContextOptions options) : DbContext(options)
{
    public DbSet<Avatar> Avatars { get; set; }
    public DbSet<Preset> Presets { get; set; }
    public DbSet<PresetCategory> PresetCategories { get; set; }
    public DbSet<PresetSettings> PresetSettings { get; set; }
    public DbSet<UserPreference> UserPrefs { get; set; }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // Applies every IEntityTypeConfiguration in this assembly, such as the private Builder
        // classes nested in Preset and PresetSettings that store their lists as JSON.
        builder.ApplyConfigurationsFromAssembly(typeof(AppDbContext).Assembly);
    }
}
