/*
 * Finds, caches and applies the migrators that upgrade stored JSON content to its type's current
 * version. GetMigrations scans the content type's assembly for non-abstract IJsonContentMigrator
 * classes whose attribute names that type. It orders them by target version, throws on duplicate
 * versions, and takes the highest as the current version, or 1 when none exist. Migrate compares
 * the container's type name and version with that result, then runs each migrator above the stored
 * version in ascending order, passing each output to the next.
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Reflection;
using Zenvolin.Utilities.Formatting;
using Zenvolin.Utilities.Json.Migrations;
using Zenvolin.Utilities.Reflection;

namespace Zenvolin.Utilities.Json;

internal static class JsonContentMigrator {
	/// <summary>
	/// Filled on the first lookup of each type and never evicted; concurrent, as content may be
	/// migrated on several threads at once.
	/// </summary>
	private static readonly ConcurrentDictionary<Type, Migrations> MigrationsLookup = [];

	public static JsonNode? Migrate(Type contentType, JsonContainer container) {
		var (targetVersion, contentTypeName, migrations) = GetMigrations(contentType);
		
		if (contentTypeName != container.Type)
		{
			throw new NotSupportedException($"Expected content of type '{contentTypeName}'. Actual type was '{container.Type}'");
		}
		
		if (container.Version == targetVersion) {
			return container.Content;
		}
		
		if (container.Version > targetVersion) {
			throw new NotSupportedException("JSON content version is too new and cannot be migrated");
		}
		
		// Example: stored version 2 with migrators targeting 2, 3 and 4; SkipWhile drops the one
		// for 2, then fresh instances for 3 and 4 run in turn. This relies on the array being
		// sorted by target version.
		return migrations
			.SkipWhile(x => x.Attr.TargetVersion <= container.Version)
			.Select(descriptor => (IJsonContentMigrator)Activator.CreateInstance(descriptor.MigratorType)!)
			.Aggregate(container.Content, (current, migrator) => migrator.Migrate(current));
	}

	public static Migrations GetMigrations(Type type) {
		// Two threads can miss at once and both build the entry; the indexer write at the end lets
		// the last one win, and both results are equal.
		if (MigrationsLookup.TryGetValue(type, out var migrations)) {
			return migrations;
		}
		
		// If no identifier is present, fall back on the type's fullname.
		var contentTypeName = type.GetCustomAttribute<JsonContentAttribute>()?.Identifier
			?? type.GetDisplay(TypeDisplayOptions.Namespace | TypeDisplayOptions.EnclosingTypes | TypeDisplayOptions.Name
				| TypeDisplayOptions.TypeKeywords | TypeDisplayOptions.GenericArguments | TypeDisplayOptions.AssemblyName);
			
		var migrators = type.Assembly.GetTypes()
			.Where(x => !x.IsAbstract)
			.Where(x => typeof(IJsonContentMigrator).IsAssignableFrom(x))
			.Select(x => new Migrator(x, x.GetCustomAttribute<JsonContentMigrationAttribute>()!))
			.Where(x => x.Attr is not null)
			.Where(x => x.Attr.ContentType == type)
			.OrderBy(x => x.Attr.TargetVersion)
			.ToArray();

		var conflicts = migrators
			.GroupBy(x => x.Attr.TargetVersion)
			.Where(x => x.Count() > 1)
			.ToArray();
		if (conflicts.Length != 0) {
			var message = conflicts.Select(x => $"Version: {x.Key}: {x.Select(y => y.MigratorType).Join(", ")}").Join("; ");
			throw new Exception($"Duplicate migrators: {message}");
		}

		var effectiveVersion = migrators.Select(x => x.Attr.TargetVersion).DefaultIfEmpty(1).Max();
		
		return MigrationsLookup[type] = new Migrations(effectiveVersion, contentTypeName, migrators);
	}

	public readonly record struct Migrations(int CurrentVersion, string ContentType, Migrator[] Migrators);

	public readonly record struct Migrator(Type MigratorType, JsonContentMigrationAttribute Attr);
}
