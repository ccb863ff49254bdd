/*
 * Applies pending EF Core migrations one at a time at startup and logs each target version. If
 * nothing is pending, it returns before logging anything. It always sets PresetsMigrator's static
 * logger factory first, even when there is nothing to apply.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Zenvolin.VRC.OSCLink.App.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;

namespace Zenvolin.VRC.OSCLink.App.Data;

/// <summary>
/// Performs pending database migrations when the app starts up.
/// </summary>
internal class DbMigrationStartupService(ILoggerFactory loggerFactory, AppDbContext context) : IStartupService
{
    /// <inheritdoc />
    public void Run()
    {
        PresetsMigrator.LoggerFactory = loggerFactory;

        var toApply = context.Database
            .GetPendingMigrations()
            .ToList();
        if (!toApply.Any())
            return;

        var logger = loggerFactory.CreateLogger("Zenvolin.VRC.OSCLink.Migrator");
        logger.LogInformation("Migrating database");

        try
        {
            // Turns on SQLite foreign key enforcement for this connection before any migration
            // runs.
            context.Database.ExecuteSql($"PRAGMA FOREIGN_KEYS = 1");
            foreach (var migration in toApply)
            {
                // GetPendingMigrations lists migrations in apply order, so each call moves the
                // schema forward one named migration.
                context.Database.Migrate(migration);
                logger.LogInformation("Migrated database to version {migration}", migration);
            }
        }
        catch (Exception e)
        {
            logger.LogCritical(e, "Error while migrating database");
            // Rethrown after logging so the failure reaches the caller instead of being swallowed.
            throw;
        }
        finally
        {
            context.Database.ExecuteSql($"PRAGMA FOREIGN_KEYS = 1");
        }

        logger.LogInformation("Database migration complete");
    }
}
