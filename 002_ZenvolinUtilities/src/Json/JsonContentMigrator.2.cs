/*
 * Brings a versioned JSON payload up to the current version of its .NET content type.
 * GetMigrations scans the content type's assembly for concrete IJsonContentMigrator types whose
 * JsonContentMigrationAttribute names that type. It orders them by TargetVersion and caches the
 * result per type. Migrate checks the container's type name and version, then feeds the content
 * through each migrator newer than the stored version.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Json.Nodes;
using Zenvolin.Utilities;
using Zenvolin.Utilities.Formatting;
using Zenvolin.Utilities.Json;

namespace Zenvolin.Utilities.Json;

internal static class JsonContentMigrator {
    private static readonly ConcurrentDictionary<Type, Migrations> MigrationsLookup = [];

    public readonly record struct Migrations(
        int CurrentVersion,
        string ContentType,
        Migrator[] Migrators
        );
    public readonly record struct Migrator(
        Type MigratorType,
        JsonContentMigrationAttribute Attr
        );

    public static JsonNode Migrate(Type contentType, JsonContainer container) {
        var (targetVersion, contentTypeName, migratorRecords) = GetMigrations(contentType);

        if (container.Type != contentTypeName)
            throw new NotSupportedException($"Expected content of type '{contentTypeName}'. Actual type was '{container.Type}'");

        if (container.Version == targetVersion)
            return container.Content;

        if (container.Version > targetVersion)
            throw new NotSupportedException("JSON content version is too new and cannot be migrated");

        var sourceVersion = container.Version;
        // This relies on the ascending TargetVersion order. With migrators for 2, 3 and 4 and a
        // stored version of 2, the first is skipped, then 3 and 4 run in turn, each on the
        // previous output. Each migrator is created anew through its parameterless constructor.
        return migratorRecords
            .SkipWhile(x => x.Attr.TargetVersion <= sourceVersion)
            .Select(descriptor => ((IJsonContentMigrator)Activator.CreateInstance(descriptor.MigratorType)))
            .Aggregate(container.Content, (current, migrator) => migrator.Migrate(current));
    }

    public static Migrations GetMigrations(Type type) {
        if (MigrationsLookup.TryGetValue(type, out var migrations))
            return migrations;

        // Without a JsonContentAttribute identifier, container.Type must match the type's full
        // display name, including its assembly name.
        var contentTypeName = type.GetCustomAttribute<JsonContentAttribute>()?.Identifier
            ?? type.GetDisplay(TypeDisplayOptions.Namespace | TypeDisplayOptions.NestedTypes | TypeDisplayOptions.Name | TypeDisplayOptions.TypeKeywords | TypeDisplayOptions.GenericArguments | TypeDisplayOptions.AssemblyName);
        Migrator[] migratorRecords = type.Assembly
            .GetTypes()
            .Where(x => !x.IsAbstract)
            .Where(x => typeof(IJsonContentMigrator).IsAssignableFrom(x))
            .Select(x => new Migrator(x, x.GetCustomAttribute<JsonContentMigrationAttribute>()))
            .Where(x => x.Attr != null)
            .Where(x => x.Attr.ContentType == type)
            .OrderBy(x => x.Attr.TargetVersion)
            .ToArray();

        if (migratorRecords.GroupBy(x => x.Attr.TargetVersion).Where(x => x.Count() > 1).ToArray() is [.. { Length: > 0 } duplicateVersions]) {
            var summary = duplicateVersions.Select(x => $"Version: {x.Key}: {x.Select(y => y.MigratorType).Join(", ")}").Join("; ");
            throw new Exception($"Duplicate migrators: {summary}");
        }

        // A type with no migrators is at version 1.
        var currentVersion = migratorRecords.Select(x => x.Attr.TargetVersion).DefaultIfEmpty(1).Max();
        migrations = new Migrations(currentVersion, contentTypeName, migratorRecords);
        // Concurrent first calls may each build and store a record, and the stored values are
        // equal.
        return MigrationsLookup[type] = migrations;
    }
}
