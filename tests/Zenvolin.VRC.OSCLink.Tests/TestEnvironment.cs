using System.Runtime.CompilerServices;

namespace Zenvolin.VRC.OSCLink.Tests;

/// <summary>
/// Points the app's user data, the game's OSC config folder (%AppData%/../LocalLow/...) and the
/// OSCQuery discovery folder at a temporary folder, before anything reads them.
/// </summary>
public static class TestEnvironment
{
    public static readonly string Folder = Directory.CreateTempSubdirectory("oscl-tests").FullName;

    [ModuleInitializer]
    internal static void Initialize()
    {
        Environment.SetEnvironmentVariable("OSCLINK_USER_DATA", Path.Join(Folder, "UserData"));
        Environment.SetEnvironmentVariable("AppData", Path.Join(Folder, "AppData", "Roaming"));
        Environment.SetEnvironmentVariable("OSCQUERY_DISCOVERY_FOLDER", Path.Join(Folder, "Discovery"));
    }
}
