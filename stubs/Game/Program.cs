// Stand-in for the game's OSC side. It wears an avatar with parameters, applies what arrives on
// ReceivePort (the app's Osc:SendPort) to them, and sends avatar changes and parameter values to
// the app: to SendPort (the app's Osc:ReceivePort) and to the OSC services it discovers through
// OSCQuery. It advertises its own OSC and OSCQuery services and answers its OSCQuery tree over
// HTTP. On an avatar change it writes the avatar's OSC config file where the app looks for it
// ($AppData/../LocalLow/VRChat/VRChat/OSC/<user>/Avatars/<avatar>.json).
//
// Commands: avatar <id> | set <name> <value> [<name> <value>...] | show | quit
// Settings: appsettings.json, overridden by GAME_ environment variables (e.g. GAME_ReceivePort).
using Microsoft.Extensions.Configuration;
using Game;

var config = new ConfigurationBuilder()
    .AddJsonFile(Path.Join(AppContext.BaseDirectory, "appsettings.json"))
    .AddEnvironmentVariables("GAME_")
    .Build()
    .Get<GameSettings>()!;

using var game = new OscGame(config);
game.Start();
Console.WriteLine($"Game: receiving OSC on {config.Host}:{config.ReceivePort}, sending to {config.Host}:{config.SendPort}; avatars: {string.Join(", ", config.Avatars.Keys)}");

while (Console.ReadLine() is { } line)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words)
        {
            case ["avatar", var id]:
                await game.ChangeAvatarAsync(id);
                break;
            case ["set", .. var pairs] when pairs.Length > 0 && pairs.Length % 2 == 0:
                await game.SetAsync(pairs.Chunk(2).Select(x => (x[0], x[1])).ToList());
                break;
            case ["show"]:
                game.Show();
                break;
            case ["quit"]:
                return;
            case []:
                break;
            default:
                Console.WriteLine("Commands: avatar <id> | set <name> <value> [<name> <value>...] | show | quit");
                break;
        }
    }
    catch (Exception e) when (e is ArgumentException or FormatException or KeyNotFoundException)
    {
        Console.WriteLine($"Game: {e.Message}");
    }
}
