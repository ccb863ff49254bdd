namespace Zenvolin.Utilities.Json.Migrations;

/// <summary>
/// Upgrades stored JSON content by one version. Implementations carry
/// <see cref="JsonContentMigrationAttribute"/> and a public parameterless constructor.
/// </summary>
public interface IJsonContentMigrator
{
    System.Text.Json.Nodes.JsonNode? Migrate(System.Text.Json.Nodes.JsonNode? content);
}
