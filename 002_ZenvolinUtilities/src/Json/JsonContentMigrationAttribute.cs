/*
 * Names the content type a migrator upgrades and the version its output reaches; content starts at
 * version 1, so targets below 2 throw.
 */
namespace Zenvolin.Utilities.Json;

[AttributeUsage(AttributeTargets.Class)]
public class JsonContentMigrationAttribute : Attribute
{
    public JsonContentMigrationAttribute(Type contentType, int version)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(version, 2); // No need to migrate up to initial version
        
        ContentType = contentType;
        TargetVersion = version;
    }
    
    public Type ContentType { get; }
    public int TargetVersion { get; }
}
