/*
 * Registers database access: the Data Source is rebased onto the user data folder, the migration
 * startup service is added as scoped, and AppDbContext is registered through a factory and as a
 * transient SQLite context.
 */
using System.Data.Common;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Zenvolin.VRC.OSCLink.App.Common;

namespace Zenvolin.VRC.OSCLink.App.Data;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Adds the app database access services to the DI container
    /// </summary>
    /// <param name="services"></param>
    /// <param name="connectionString"></param>
    public static void AddAppDatabase(this IServiceCollection services, string connectionString)
    {
        var cs = new DbConnectionStringBuilder { ConnectionString = connectionString };
        var ds = cs["Data Source"]?.ToString() ?? "";
        // A relative path such as app.db becomes a full path under Constants.UserDataFolder, while
        // a rooted path keeps its location.
        ds = Path.GetFullPath(ds, Constants.UserDataFolder);
        cs["Data Source"] = ds;

        services.AddScoped<IStartupService, DbMigrationStartupService>();
        services.AddDbContextFactory<AppDbContext>();
        services.AddDbContext<AppDbContext>(options =>
            options.UseSqlite(cs.ConnectionString,
                sqlite => sqlite.MigrationsAssembly(typeof(ServiceCollectionExtensions).Assembly)
            ),
            ServiceLifetime.Transient
        );
    }
}
