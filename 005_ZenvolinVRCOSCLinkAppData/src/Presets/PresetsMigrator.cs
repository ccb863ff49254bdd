using Microsoft.Extensions.Logging;

namespace Zenvolin.VRC.OSCLink.App.Data.Presets;

/// <summary>
/// Holds the logging of the presets data migrations, set before the database is migrated.
/// </summary>
public static class PresetsMigrator
{
    public static ILoggerFactory? LoggerFactory { get; set; }
}
