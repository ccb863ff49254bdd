/*
 * Tests the OSC layer against hand-built packets: byte-exact message and bundle encoding, and
 * dispatch by node and tree scope. They also run a live server that takes UDP packets from a test
 * socket on ReceivePort into the state client and sends state writes to SendPort. Finally, they
 * check that a taken port makes StartAsync throw and leaves the manager not running.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.VRC.OSCLink.App.Services.Osc;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Tests.App;

public class OscTests : AppTestContext
{
    /// <summary>
    /// Builds wire bytes by hand: strings are written as ASCII with padding supplied by the caller,
    /// and numbers are taken from BitConverter and reversed into big-endian, which holds on a
    /// little-endian machine.
    /// </summary>
    private static byte[] Bytes(params object[] parts) => parts.SelectMany(x => x switch
    {
        string s => Encoding.ASCII.GetBytes(s),
        int i => BitConverter.GetBytes(i).Reverse(),
        float f => BitConverter.GetBytes(f).Reverse(),
        long l => BitConverter.GetBytes(l).Reverse(),
        byte[] b => b,
        _ => throw new ArgumentException(),
    }).ToArray();

    /// <summary>
    /// The 23-character address plus its terminator fills 24 bytes, and ",fiTFs" is padded to 8. T
    /// and F carry no argument bytes, so only the float, the int and the 8-byte padded string
    /// follow.
    /// </summary>
    private static readonly byte[] ParametersMessage = Bytes(
        "/avatar/parameters/Size\0", ",fiTFs\0\0", 0.5f, 3, "avtr_x\0\0");

    [Fact]
    public void OscMessage_WritesAndReadsTheWireFormat()
    {
        var message = OscMessage.Create("/avatar/parameters/Size", new object[] { 0.5f, 3, true, false, "avtr_x" });
        using var stream = new MemoryStream();
        message.Serialize(stream);

        Assert.Equal(ParametersMessage, stream.ToArray());
        var parsed = Assert.Single(OscMessage.Parse(ParametersMessage));
        Assert.Equal("/avatar/parameters/Size", parsed.Address);
        Assert.Equal("fiTFs", new string(parsed.Types));
        Assert.Equal([0.5f, 3, true, false, "avtr_x"], parsed.Arguments);
    }

    [Fact]
    public void OscMessage_ReadsEveryMessageOfABundle()
    {
        var change = Bytes("/avatar/change\0\0", ",s\0\0", "avtr_y\0\0");
        // In a bundle, each element is preceded by its int32 length. A time tag of 1 means
        // "immediately", and SerializeBundle must write it back unchanged for the byte-for-byte
        // round trip below.
        var bundle = Bytes("#bundle\0", 1L, change.Length, change, ParametersMessage.Length, ParametersMessage);

        var messages = OscMessage.Parse(bundle);

        Assert.Equal(["/avatar/change", "/avatar/parameters/Size"], messages.Select(x => x.Address));
        Assert.Equal(["avtr_y"], messages[0].Arguments);
        using var written = new MemoryStream();
        OscMessage.SerializeBundle(written, OscMessage.Parse(bundle));
        Assert.Equal(bundle, written.ToArray());
    }

    [Fact]
    public void Dispatcher_CallsNodeListenersForTheirAddressAndTreeListenersForEverythingBelow()
    {
        var dispatcher = new OscMessageDispatcher();
        var calls = new List<string>();
        dispatcher.Register("/avatar/change", OscEndpointListenerScope.Node, m => calls.Add("change:" + m.Address));
        dispatcher.Register("/avatar", OscEndpointListenerScope.Node, m => calls.Add("avatar-node:" + m.Address));
        dispatcher.Register("/avatar", OscEndpointListenerScope.Tree, m => calls.Add("avatar-tree:" + m.Address));

        dispatcher.Dispatch(OscMessage.Create("/avatar/change", "avtr_x"));
        dispatcher.Dispatch(OscMessage.Create("/avatar", 1));
        dispatcher.Dispatch(OscMessage.Create("/avatars", 1));

        // "/avatar/change" reaches its node listener and then the /avatar tree listener. "/avatar"
        // reaches both /avatar listeners. "/avatars" reaches none, so tree scope follows path
        // segments, not a string prefix.
        Assert.Equal(["change:/avatar/change", "avatar-tree:/avatar/change", "avatar-node:/avatar", "avatar-tree:/avatar"], calls);
    }

    [Fact]
    public async Task OscServer_ReceivesFromTheGameAndSendsWritesToIt()
    {
        // The test plays the game by listening on SendPort, where the server sends writes.
        using var game = new UdpClient(new IPEndPoint(IPAddress.Loopback, SendPort));
        var manager = App.Services.GetRequiredService<OscServerManager>();
        await manager.StartAsync();
        var client = manager.Server!.Sync.StateClient;

        var received = new TaskCompletionSource<StatePropertyUpdateModel>();
        client.StatePropertyUpdated += (model, _) => received.TrySetResult(model);
        await game.SendAsync(ParametersMessage, new IPEndPoint(IPAddress.Loopback, ReceivePort));
        var update = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // A packet from the game arrives as a non-write update, and its whole argument list is
        // stored under its address.
        Assert.Equal(("/avatar/parameters/Size", "fiTFs", false), (update.Path, update.OscType, update.Write));
        Assert.Equal([0.5f, 3, true, false, "avtr_x"], client.Session!.State.Properties["/avatar/parameters/Size"].Value);

        foreach (var value in new[] { 0.25f, 0.75f })
            await client.UpdateStateProperty(new StatePropertyUpdateModel { Path = "/avatar/parameters/Size", OscType = "f", Value = [value], Write = true });
        // Both writes are sent before any is read, so each must arrive as its own single-message
        // packet, in send order.
        foreach (var value in new[] { 0.25f, 0.75f })
        {
            var sent = Assert.Single(OscMessage.Parse((await game.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(5))).Buffer));
            Assert.Equal(("/avatar/parameters/Size", value), (sent.Address, sent.Arguments.Single()));
        }

        await manager.StopAsync();
        Assert.False(manager.IsRunning);
    }

    [Fact]
    public async Task OscServer_FailingToStartIsNotShownAsRunning()
    {
        // Holding ReceivePort makes the server's bind fail with SocketException.
        using var taken = new UdpClient(new IPEndPoint(IPAddress.Loopback, ReceivePort));
        var manager = App.Services.GetRequiredService<OscServerManager>();

        await Assert.ThrowsAsync<SocketException>(manager.StartAsync);
        Assert.False(manager.IsRunning);
    }
}
