using System.Reflection;

namespace Zenvolin.VRC.OSCLink.App.Common;

public static class Constants
{
    public static Version Version { get; private set; }
    
    public static string InformationalVersion { get; private set; }
    
    public static string Build { get; private set; }

    public static readonly string Environment;
    public static readonly string UserDataFolder;

    /// <summary>
    /// Environment is read from the ENVIRONMENT variable (Production when unset). UserDataFolder is
    /// a per-user folder, or the folder the OSCLINK_USER_DATA variable names; it is created here.
    /// </summary>
    static Constants()
    {
        Environment = System.Environment.GetEnvironmentVariable("ENVIRONMENT") ?? "Production";
        UserDataFolder = Path.GetFullPath(System.Environment.GetEnvironmentVariable("OSCLINK_USER_DATA")
            ?? Path.Join(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "Zenvolin", "OSCLink"));
        Directory.CreateDirectory(UserDataFolder);
    }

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
