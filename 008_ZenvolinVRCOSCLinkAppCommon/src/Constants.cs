using System.Reflection;

namespace Zenvolin.VRC.OSCLink.App.Common;

public static class Constants
{
    public static Version Version { get; private set; }
    
    public static string InformationalVersion { get; private set; }
    
    public static string Build { get; private set; }

    public static readonly string Environment;
    public static readonly string UserDataFolder;

    public static void LoadVersion(Assembly assembly)
    {
        var attr = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
        // Without the attribute, every property keeps its previous value.
        if (attr is null) return;

        InformationalVersion = attr.InformationalVersion;
        var parts = InformationalVersion.Split('+');
        Version = Version.Parse(parts[0]);
        // For "1.2.3+abcdef0123", Version is 1.2.3 and Build is "abcdef0"; the suffix must have at
        // least 7 characters.
        Build = parts.ElementAtOrDefault(1)?[..7];
    }
}
