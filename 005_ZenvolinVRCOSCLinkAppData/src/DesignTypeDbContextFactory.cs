/*
 * Gives EF Core's design-time tools an AppDbContext. The context points SQLite at app.db in the
 * user data folder and reads migrations from the context's own assembly.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Zenvolin.VRC.OSCLink.App.Common;

namespace Zenvolin.VRC.OSCLink.App.Data;

/// <summary>
/// Used by EF Core to get a DbContext at design time
/// </summary>
internal sealed class DesignTypeDbContextFactory : IDesignTimeDbContextFactory<AppDbContext>
{
    /// <inheritdoc />
    public AppDbContext CreateDbContext(string[] args)
    {
        // Sets the process-wide ENVIRONMENT variable before options are built. The args parameter
        // is not used.
        Environment.SetEnvironmentVariable("ENVIRONMENT", "Development");

        var optionsBuilder = new DbContextOptionsBuilder<AppDbContext>();

        // GetFullPath resolves app.db against Constants.UserDataFolder, the same base that
        // AddAppDatabase uses for its data source.
        var connectionStringBuilder = new DbConnectionStringBuilder
        {
            ["Data Source"] = Path.GetFullPath("app.db", Constants.UserDataFolder)
        };

        optionsBuilder
            .UseSqlite(connectionStringBuilder.ConnectionString, options =>
            {
                options.MigrationsAssembly(typeof(AppDbContext).Assembly);
            });

        return new AppDbContext(optionsBuilder.Options);
    }
}
