/*
 * Stores user preferences as JSON text in a database table keyed by string, and caches one lookup
 * task per key so that concurrent readers of the same key share a single query. Reading a key that
 * has no row yet inserts an empty row for it. Saving writes to the database first and then
 * replaces the cached task with the saved object. The generic overloads serialize and deserialize
 * values with System.Text.Json.
 */
using Microsoft.EntityFrameworkCore;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.VRC.OSCLink.App.Data;
using Zenvolin.VRC.OSCLink.App.Data.Settings;
using System.Collections.Concurrent;
using System.Text.Json;

namespace Zenvolin.VRC.OSCLink.App.Services.Settings;

[Singleton]
public class UserPrefs
{
    private readonly IDbContextFactory<AppDbContext> dbf;
    /// <summary>
    /// The cache holds tasks rather than values, so a caller who arrives while a lookup is still
    /// running awaits the same task.
    /// </summary>
    private readonly ConcurrentDictionary<string, Task<UserPreference>> _cache;

    public UserPrefs(IDbContextFactory<AppDbContext> dbf)
    {
        this.dbf = dbf;
        _cache = [];
    }

    public async Task<T?> GetAsync<T>(string key, CancellationToken ct = default)
    {
        var pref = await GetAsync(key, ct);
        // A missing or null Value gives default(T), such as null for a reference type or 0 for
        // int, without calling the deserializer.
        if (pref?.Value is not { } value) return default;
        return JsonSerializer.Deserialize<T>(value);
    }

    public async Task<UserPreference> GetAsync(string key, CancellationToken ct = default)
    {
        // The factory takes the first caller's token through the args tuple. If that caller
        // cancels, the shared task fails for everyone awaiting it, and the catch below drops it
        // from the cache.
        var lookup = _cache.GetOrAdd(
            key,
            static async (key, args) =>
            {
                var (dbf, ct) = args;
                await using var db = await dbf.CreateDbContextAsync(ct);

                var pref = await db.UserPrefs.FindAsync([key], ct);
                if (pref != null) return pref;

                // Create empty entry for key if it doesn't exist yet
                pref = new UserPreference {Key = key};
                db.UserPrefs.Add(pref);
                await db.SaveChangesAsync(ct);

                return pref;
            },
            (dbf, ct));
        try
        {
            return await lookup;
        }
        catch
        {
            // A cancelled or failed lookup is not kept, so the next caller reads the key again.
            _cache.TryRemove(new(key, lookup));
            throw;
        }
    }

    public Task SaveAsync<T>(string key, T value, CancellationToken ct = default)
    {
        return SaveAsync(
            new UserPreference
            {
                Key = key,
                Value = JsonSerializer.Serialize(value)
            }, ct);
    }

    public async Task SaveAsync(UserPreference pref, CancellationToken ct = default)
    {
        await using var db = await dbf.CreateDbContextAsync(ct);
        // A key that was never read has no row yet, so it is inserted instead of updated.
        if (await db.UserPrefs.AnyAsync(x => x.Key == pref.Key, ct))
            db.UserPrefs.Update(pref);
        else
            db.UserPrefs.Add(pref);
        await db.SaveChangesAsync(ct);
        // Every GetAsync after this returns the saved object at once, without a query.
        _cache[pref.Key] = Task.FromResult(pref);
    }
}
