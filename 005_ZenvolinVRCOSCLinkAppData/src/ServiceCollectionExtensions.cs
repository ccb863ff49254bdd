using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.VRC.OSCLink.App.Common;

namespace Zenvolin.VRC.OSCLink.App.Data;

/// <summary>
/// Collection of service related extension methods for database registration.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Adds the database to the given service collection.
    /// </summary>
    public static void AddAppDatabase(this IServiceCollection services, string connectionString)
    {
        var connectionStringBuilder = new DbConnectionStringBuilder
        {
            ConnectionString = connectionString
        };

        // Make data source absolute
        var dataSource = connectionStringBuilder["Data Source"]?.ToString()
            ?? string.Empty;
        // Relative paths resolve against the user data folder instead of the working directory. An
        // absolute Data Source is kept as given.
        dataSource = Path.GetFullPath(dataSource, Constants.UserDataFolder);
        connectionStringBuilder["Data Source"] = dataSource;

        services.AddScoped<IStartupService, DbMigrationStartupService>();

        // The factory is registered as transient, and callers create and dispose their own
        // contexts from it.
        services.AddDbContextFactory<AppDbContext>(options =>
        {
            options.UseSqlite(connectionStringBuilder.ConnectionString, sqlite =>
            {
                sqlite.MigrationsAssembly(typeof(ServiceCollectionExtensions).Assembly);
            });
        }, ServiceLifetime.Transient);
    }
}
