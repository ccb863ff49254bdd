/*
 * Runs at startup to bring the schema up to date: it returns early when nothing is pending,
 * otherwise applies each pending migration in turn, logging progress and logging then rethrowing
 * any failure.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Zenvolin.VRC.OSCLink.App.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;

namespace Zenvolin.VRC.OSCLink.App.Data;

internal class DbMigrationStartupService(ILoggerFactory loggerFactory, AppDbContext context) : IStartupService
{
    public void Run()
    {
        // Set before the pending check, so PresetsMigrator has a logger factory even when no
        // migration runs.
        PresetsMigrator.LoggerFactory = loggerFactory;

        // Check for pending migrations to update the database
        var pendingMigrations = context.Database.GetPendingMigrations().ToList();
        if (!pendingMigrations.Any())
        {
            return;
        }

        var logger = loggerFactory.CreateLogger("Zenvolin.VRC.OSCLink.Migrator");
        logger.LogInformation("Migrating database");
        try
        {
            context.Database.ExecuteSql($"PRAGMA FOREIGN_KEYS = 1");
            foreach (var migration in pendingMigrations)
            {
                // Migrate with a target name moves the schema up to that migration, so the ordered
                // pending list is applied one step at a time.
                context.Database.Migrate(migration);
                logger.LogInformation("Migrated database to version {migration}", migration);
            }
        }
        catch (Exception ex)
        {
            logger.LogCritical(ex, "Error while migrating database");
            throw;
        }
        finally
        {
            context.Database.ExecuteSql($"PRAGMA FOREIGN_KEYS = 1");
        }

        logger.LogInformation("Database migration complete");
    }
}
