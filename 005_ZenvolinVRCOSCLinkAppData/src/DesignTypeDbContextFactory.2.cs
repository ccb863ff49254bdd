/*
 * Builds an AppDbContext for the EF Core design-time tools, pointing SQLite at app.db in the user
 * data folder and marking the environment as Development.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Data.Common;
using Zenvolin.VRC.OSCLink.App.Common;

namespace Zenvolin.VRC.OSCLink.App.Data
{
    /// <summary>
    /// This tool class is needed by the dotnet ef CLI tool to add/remove/run migrations
    /// </summary>
    internal sealed class DesignTypeDbContextFactory : IDesignTimeDbContextFactory<AppDbContext>
    {
        public AppDbContext CreateDbContext(string[] args)
        {
            Environment.SetEnvironmentVariable("ENVIRONMENT", "Development");

            var optionsBuilder = new DbContextOptionsBuilder<AppDbContext>();
            // The builder quotes the path when needed, so folders with spaces or semicolons still
            // give a valid connection string.
            var cs = new DbConnectionStringBuilder
            {
                ["Data Source"] = Path.GetFullPath("app.db", Constants.UserDataFolder)
            };
            // Migrations come from the assembly holding AppDbContext, matching the runtime
            // registration.
            optionsBuilder.UseSqlite(cs.ConnectionString,
                options => options.MigrationsAssembly(typeof(AppDbContext).Assembly)
            );
            return new AppDbContext(optionsBuilder.Options);
        }
    }
}
