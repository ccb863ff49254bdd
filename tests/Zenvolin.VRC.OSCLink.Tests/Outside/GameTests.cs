/*
 * Runs the app's OSC server manager between a test UDP socket on the game's side and a web client
 * joined to the manager's session on a StateServerHost fixture. SendAsync encodes an OSC message
 * and sends it to ReceivePort, where the app listens. The app passes it on to the session, and the
 * joined member sees a property update. Writes from the member come back as OSC datagrams on
 * SendPort, where the socket from StartAsync listens. Next subscribes before acting and waits at
 * most ten seconds.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.VRC.OSCLink.App.Common;
using Zenvolin.VRC.OSCLink.App.Services.Osc;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Tests.App;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Tests.Outside;

/// <summary>
/// The app's OSC client, started as the OSC page starts it, between the game (a UDP socket of the
/// test) and a web client joined to its session on the state server.
/// </summary>
public sealed class GameTests(StateServerHost server) : AppTestContext(server.Address), IClassFixture<StateServerHost>
{
    /// <summary>
    /// Disposed at the start of StartAsync, and the socket returned there is the one each test
    /// uses.
    /// </summary>
    private readonly UdpClient game = new(new IPEndPoint(IPAddress.Loopback, 0));

    private async Task<(StateHubClient Member, UdpClient Game)> StartAsync()
    {
        game.Dispose();
        // Bound to SendPort before the manager starts, so it is already listening when the app
        // first sends.
        var listening = new UdpClient(new IPEndPoint(IPAddress.Loopback, SendPort));
        var manager = App.Services.GetRequiredService<OscServerManager>();
        await manager.StartAsync();
        var member = await server.ClientAsync();
        // Joins the session that the app's OSC server opened on the state server, and the join has
        // to return Ok.
        Assert.Same(StateHubReturnCode.Ok, await member.JoinSession(manager.Server!.Sync.StateClient.Session!.Id));
        return (member, listening);
    }

    private async Task SendAsync(UdpClient socket, string address, object value)
    {
        using var stream = new MemoryStream();
        // The message is written to memory and sent as one datagram.
        OscMessage.Create(address, value).Serialize(stream);
        await socket.SendAsync(stream.ToArray(), new IPEndPoint(IPAddress.Loopback, ReceivePort));
    }

    private static async Task<T> Next<T>(Action<TaskCompletionSource<T>> subscribe, Func<Task> act)
    {
        // Continuations run asynchronously, so the awaiting test does not run inline inside the
        // event handler.
        var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The handler is attached before act runs, so an event raised during act cannot be missed.
        subscribe(received);
        await act();
        // A message that never arrives ends in a TimeoutException after ten seconds instead of a
        // hang.
        return await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task AParameterFromTheGame_ReachesTheJoinedSession()
    {
        var (member, socket) = await StartAsync();
        using var _ = socket;

        var update = await Next<StatePropertyUpdateModel>(
            received => member.StatePropertyUpdated += (model, _) => received.TrySetResult(model),
            () => SendAsync(socket, "/avatar/parameters/Size", 0.5f));

        Assert.Equal(("/avatar/parameters/Size", 0.5f), (update.Path, update.Value.Single()));
    }

    [Fact]
    public async Task AWriteFromTheSession_ArrivesAsOscAtTheGame()
    {
        var (member, socket) = await StartAsync();
        using var _ = socket;
        // A first value from the game puts Hat into the session, and the test then waits for the
        // member to see an update.
        await SendAsync(socket, "/avatar/parameters/Hat", false);
        await Next<StatePropertyUpdateModel>(received => member.StatePropertyUpdated += (model, _) => received.TrySetResult(model), () => Task.CompletedTask);

        // Write = true marks the update to go out to the game as OSC.
        await member.UpdateStateProperty(new StatePropertyUpdateModel { Path = "/avatar/parameters/Hat", OscType = "T", Value = [true], Write = true });
        var message = Assert.Single(OscMessage.Parse((await socket.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(10))).Buffer));

        // A bool true goes out with the type tag "T" and a single argument, true.
        Assert.Equal(("/avatar/parameters/Hat", "T", true), (message.Address, new string(message.Types), message.Arguments.Single()));
    }

    [Fact]
    public async Task AnAvatarChange_UploadsTheStateFromItsConfigAndTheMenu()
    {
        // Writes an avatar config under the expanded AppData path for the user folder usr_test.
        // Hat has both input and output, and Size has output only.
        var folder = Path.GetFullPath(Environment.ExpandEnvironmentVariables("%AppData%/../LocalLow/VRChat/VRChat/OSC/usr_test/Avatars"));
        Directory.CreateDirectory(folder);
        await File.WriteAllTextAsync(Path.Join(folder, "avtr_test.json"), """
            {"id":"avtr_test","name":"Test Avatar","hash":1,"parameters":[
              {"name":"Hat","input":{"address":"/avatar/parameters/Hat","type":"Bool"},"output":{"address":"/avatar/parameters/Hat","type":"Bool"}},
              {"name":"Size","output":{"address":"/avatar/parameters/Size","type":"Float"}}]}
            """);
        // The menu file goes in the app's user data Menus folder and is named after the avatar id.
        Directory.CreateDirectory(Path.Join(Constants.UserDataFolder, "Menus"));
        await File.WriteAllTextAsync(Path.Join(Constants.UserDataFolder, "Menus", "avtr_test.json"), JsonSerializer.Serialize(
            new MenuDescriptor { Menus = [new() { Id = "root", Controls = [new() { Name = "Hat", Type = MenuControlType.Toggle, Parameter = "Hat", Value = 1 }] }] }));
        var (member, socket) = await StartAsync();
        using var _ = socket;

        // Changed may fire with a null menu, and only a non-null one completes the wait.
        var menu = await Next<MenuDescriptor?>(
            received => member.Menu.Changed += (_, e) => { if (e.Value is not null) received.TrySetResult(e.Value); },
            () => SendAsync(socket, "/avatar/change", "avtr_test"));

        Assert.Equal("Hat", menu!.Menus![0].Controls![0].Parameter);
        var state = member.Session!.State;
        Assert.Equal("Test Avatar", state.AvatarName);
        // Hat's Bool type becomes "T" and its input plus output give ReadWrite. Size, with output
        // only, is Read.
        Assert.Equal(("T", StatePropertyAccess.ReadWrite), (state.Properties["/avatar/parameters/Hat"].OscType, state.Properties["/avatar/parameters/Hat"].Access));
        Assert.Equal(StatePropertyAccess.Read, state.Properties["/avatar/parameters/Size"].Access);
    }
}
