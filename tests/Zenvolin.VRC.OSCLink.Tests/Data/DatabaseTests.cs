/*
 * Sets up the app's database registrations on a file in a new temporary folder and runs every
 * IStartupService once. It then checks that a fresh database is migrated and empty. It also checks
 * that a preset and settings round-trip, including edits made inside their nested lists. xUnit
 * makes a new instance for each test, so each test gets its own file. Dispose clears the SQLite
 * connection pools before it deletes the folder.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.VRC.OSCLink.App.Common;
using Zenvolin.VRC.OSCLink.App.Data;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;

namespace Zenvolin.VRC.OSCLink.Tests.Data;

public sealed class DatabaseTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("oscl-db").FullName;
    private readonly ServiceProvider provider;

    public DatabaseTests()
    {
        var services = new ServiceCollection().AddLogging();
        services.AddAppDatabase($"Data Source={Path.Join(folder, "app.db")}");
        // ValidateOnBuild checks every registration while the provider is built, not when it is
        // first resolved.
        provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });
        // The startup services are resolved inside a scope that is disposed as soon as they have
        // run, before any test body starts.
        using var scope = provider.CreateScope();
        foreach (var startup in scope.ServiceProvider.GetServices<IStartupService>())
            startup.Run();
    }

    /// <summary>
    /// Each call makes a new context. The tests use one context per phase, so every read comes from
    /// the file and not from a change tracker.
    /// </summary>
    private AppDbContext Db() => provider.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContext();

    [Fact]
    public void StartupService_MigratesAFreshDatabase()
    {
        Assert.True(File.Exists(Path.Join(folder, "app.db")));
        using var db = Db();
        Assert.Empty(db.Database.GetPendingMigrations());
        Assert.Empty(db.Presets);
        Assert.Empty(db.UserPrefs);
    }

    [Fact]
    public async Task PresetAndSettings_RoundTrip_IncludingEditsInsideTheirLists()
    {
        var avatar = new Avatar("avtr_test");
        await using (var db = Db())
        {
            db.Presets.Add(new Preset
            {
                Name = "Party", Avatar = avatar,
                Parameters = [new() { Name = "Hat", Value = 1, Menus = [new() { Path = ["Outfit", "Hat"] }] }],
            });
            db.PresetSettings.Add(new PresetSettings { Blacklist = [new() { Type = PresetBlacklistItemType.Menu, Expression = "Body/*" }] });
            await db.SaveChangesAsync();
        }

        // The second phase changes data only inside lists: it sets a value, appends to a path,
        // edits one blacklist item and adds another. SaveChangesAsync has to persist all of these.
        await using (var db = Db())
        {
            var preset = await db.Presets.Include(x => x.Avatar).SingleAsync();
            preset.Parameters[0].Value = 0.5f;
            preset.Parameters[0].Menus[0].Path.Add("Top");
            var settings = await db.PresetSettings.SingleAsync();
            settings.Blacklist[0].Expression = "Hair/*";
            settings.Blacklist.Add(new() { Type = PresetBlacklistItemType.Parameter, Expression = "_*" });
            await db.SaveChangesAsync();
        }

        // The third phase uses a fresh context, so the asserts see only what was written to the
        // file.
        await using (var db = Db())
        {
            var preset = await db.Presets.Include(x => x.Avatar).SingleAsync();
            Assert.Equal("avtr_test", preset.Avatar.Id);
            Assert.Equal(0.5f, preset.Parameters.Single().Value);
            Assert.Equal(["Outfit", "Hat", "Top"], preset.Parameters[0].Menus[0].Path);
            var settings = await db.PresetSettings.SingleAsync();
            Assert.Equal(["Hair/*", "_*"], settings.Blacklist.Select(x => x.Expression));
            Assert.Equal(PresetBlacklistItemType.Parameter, settings.Blacklist[1].Type);
        }
    }

    public void Dispose()
    {
        provider.Dispose();
        // Pooled connections keep the file open, and clearing them lets the recursive delete
        // succeed.
        SqliteConnection.ClearAllPools();
        Directory.Delete(folder, true);
    }
}
