/*
 * Wraps JSON content in an envelope holding a type name and version, so stored data can be checked
 * and upgraded when it is loaded. Create takes the type name and current version from
 * JsonContentMigrator. Deserialize sends the stored node through the migrator, which rejects a
 * mismatched type or a newer version and applies any pending migrations before the node becomes T.
 * The static helpers chain these steps with parsing or writing of a string or a UTF-8 stream. They
 * return default when the JSON is the literal null.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Zenvolin.Utilities.Json;

public record JsonContainer {
	public required string Type { get; init; }
	public required int Version { get; init; }
	public JsonNode? Content { get; init; }
	
	public static JsonContainer? Parse(string json, JsonSerializerOptions? options = null) =>
		JsonSerializer.Deserialize<JsonContainer>(json, options);

	public static async Task<JsonContainer?> ParseAsync(Stream utf8Json, JsonSerializerOptions? options = null,
		CancellationToken cancellationToken = default) => await
			JsonSerializer.DeserializeAsync<JsonContainer>(utf8Json, options, cancellationToken);

	/// <summary>
	/// The same options shape both the envelope and the migrated content, so a converter or naming
	/// policy set here applies to both.
	/// </summary>
	public T? Deserialize<T>(JsonSerializerOptions? options = null) =>
		JsonSerializer.Deserialize<T>(Migrate(typeof(T)), options);
	
	private JsonNode? Migrate(Type type)
	{
		return JsonContentMigrator.Migrate(type, this);
	}

	public static T? Deserialize<T>(string json, JsonSerializerOptions? options = null) =>
		Parse(json, options) is { } container ? container.Deserialize<T>(options) : default;

	public static async Task<T?> DeserializeAsync<T>(Stream utf8Json, JsonSerializerOptions? options = null,
		CancellationToken cancellationToken = default)
	{
		var container = await ParseAsync(utf8Json, options, cancellationToken);
		// A null envelope means the input was the JSON literal null, so no type check or migration
		// is attempted.
		return container is null ? default : container.Deserialize<T>(options);
	}

	public static JsonContainer Create<T>(T? content, JsonSerializerOptions? options = null)
	{
		var (type, version) = GetTypeAndVersion(typeof(T));
		// The version stamped here is the highest migrator target for T, or 1 when T has none, so
		// new content never needs migrating until a later migrator is added.
		var node = JsonSerializer.SerializeToNode(content, options);
		return new JsonContainer { Type = type, Version = version, Content = node };
	}

	private static (string type, int version) GetTypeAndVersion(Type type)
	{
		var migrations = JsonContentMigrator.GetMigrations(type);
		return (migrations.ContentType, migrations.CurrentVersion);
	}

	public string Serialize(JsonSerializerOptions? options = null) => JsonSerializer.Serialize(this, options);

	public Task SerializeAsync(Stream utf8Json, JsonSerializerOptions? options = null,
		CancellationToken cancellationToken = default) =>
		JsonSerializer.SerializeAsync(utf8Json, this, options, cancellationToken);

	public static string Serialize<T>(T content, JsonSerializerOptions? options = null) =>
		Create(content, options).Serialize(options);

	public static Task SerializeAsync<T>(Stream utf8Json, T content, JsonSerializerOptions? options = null,
		CancellationToken cancellationToken = default) =>
		Create(content, options).SerializeAsync(utf8Json, options, cancellationToken);
}
