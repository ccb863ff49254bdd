/*
 * Runs the library's hub clients and API clients against a freshly started state server. xUnit
 * creates a new class instance for each test, so each test gets its own server and downloads
 * folder, and the server is disposed when that test ends. Event-driven checks go through Next: it
 * subscribes a completion source to a client event, triggers the action, and waits for the first
 * matching value. The tests cover joining, update relaying and non-echoing, menu upload, session
 * end, and download info.
 */
using System.Net.Http.Json;
using Zenvolin.VRC.OSCLink.Api;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Tests.Outside;

public sealed class StateServerTests : IAsyncLifetime
{
    private readonly StateServerHost server = new();

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await server.DisposeAsync();

    /// <summary>
    /// The subscribe callback must attach the handler before it triggers the action, or the event
    /// could be missed. The 10-second WaitAsync turns a missing event into a TimeoutException
    /// instead of a hung test.
    /// </summary>
    private static async Task<T> Next<T>(Func<TaskCompletionSource<T>, Task> subscribe)
    {
        // RunContinuationsAsynchronously keeps the awaiting test code from running inline inside
        // the client's event handler.
        var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        await subscribe(received);
        return await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Join_FindsTheOwnersSession_AndAWrongIdIsNotFound()
    {
        var owner = await server.ClientAsync();
        var member = await server.ClientAsync();
        var id = await owner.CreateSession();
        await owner.UpdateStateAsync(new StateUpdateModel
        {
            AvatarId = "avtr_x",
            State = new StateModel { AvatarName = "Avatar", Properties = { ["/avatar/parameters/Size"] = new() { Description = null, OscType = "f", Access = StatePropertyAccess.ReadWrite, Value = [0.5f] } } },
        });

        // An unknown id returns SessionNotFound and leaves the member unjoined. A valid id returns
        // the state the owner uploaded.
        Assert.Same(StateHubReturnCode.SessionNotFound, await member.JoinSession("wrong"));
        Assert.False(member.Joined);
        Assert.Same(StateHubReturnCode.Ok, await member.JoinSession(id));
        Assert.Equal("Avatar", member.Session!.State.AvatarName);
        Assert.Equal([0.5f], member.Session.State.Properties["/avatar/parameters/Size"].Value);
    }

    [Fact]
    public async Task Updates_ReachTheOtherMembers_AndAreNotEchoed()
    {
        var owner = await server.ClientAsync();
        var member = await server.ClientAsync();
        await member.JoinSession(await owner.CreateSession());
        var writesAtMember = 0;
        // This counter sees every update the member receives. Only updates flagged Write are
        // counted.
        member.StatePropertyUpdated += (model, _) => { if (model.Write) Interlocked.Increment(ref writesAtMember); };

        var atMember = await Next<StatePropertyUpdateModel>(async received =>
        {
            member.StatePropertyUpdated += (model, _) => received.TrySetResult(model);
            await owner.UpdateStateProperty(new StatePropertyUpdateModel { Path = "/avatar/parameters/Hat", OscType = "T", Value = [true] });
        });
        // The owner's update reaches the member with Write still false.
        Assert.Equal(("/avatar/parameters/Hat", true, false), (atMember.Path, atMember.Value.Single(), atMember.Write));

        var atOwner = await Next<StatePropertyUpdateModel>(async received =>
        {
            owner.StatePropertyUpdated += (model, _) => { if (model.Write) received.TrySetResult(model); };
            await member.UpdateStateProperty(new StatePropertyUpdateModel { Path = "/avatar/parameters/Hat", OscType = "T", Value = [false], Write = true });
        });
        Assert.Equal(false, atOwner.Value.Single());
        // The delay gives an echo of the member's own write time to arrive. Exactly one counted
        // write means the member saw its own local write and nothing came back from the server.
        await Task.Delay(300);
        Assert.Equal(1, writesAtMember);
    }

    [Fact]
    public async Task AMenuUpload_ReachesTheMembers()
    {
        var owner = await server.ClientAsync();
        var member = await server.ClientAsync();
        var id = await owner.CreateSession();
        await member.JoinSession(id);
        using var http = new HttpClient { BaseAddress = new Uri(server.Address) };

        // A session with no upload has no menu, so the API returns null.
        Assert.Null(await new StateApiClient(http).GetMenuAsync(id));
        var menu = await Next<MenuDescriptor?>(async received =>
        {
            // Changes to a null value are ignored, so only the uploaded descriptor completes the
            // wait.
            member.Menu.Changed += (_, e) => { if (e.Value is not null) received.TrySetResult(e.Value); };
            await new StateApiClient(http).UploadMenuAsync(id, new MenuDescriptor { Menus = [new() { Id = "root", Controls = [new() { Name = "Hat", Parameter = "Hat" }] }] });
        });
        Assert.Equal("Hat", menu!.Menus![0].Controls![0].Name);
    }

    [Fact]
    public async Task TheOwnerLeaving_EndsTheMembersSession()
    {
        var owner = await server.ClientAsync();
        var member = await server.ClientAsync();
        var id = await owner.CreateSession();
        await member.JoinSession(id);

        // When the owner leaves, the member receives a null state, is no longer joined, and the
        // session id can no longer be joined by a new client.
        var state = await Next<StateModel?>(async received =>
        {
            member.StateUpdated += x => received.TrySetResult(x);
            await owner.LeaveSession();
        });

        Assert.Null(state);
        Assert.False(member.Joined);
        Assert.Same(StateHubReturnCode.SessionNotFound, await (await server.ClientAsync()).JoinSession(id));
    }

    [Fact]
    public async Task Downloads_DescribeTheNewestPackage()
    {
        using var http = new HttpClient { BaseAddress = new Uri(server.Address) };
        Assert.False((await new DownloadsApiClient(http).GetWindowsInfoAsync()).Exists);

        // The package name carries the version and, after '+', the build. For example,
        // OSCLink-2.1.0+abcdef0.zip with 42 zero bytes gives version 2.1.0, build abcdef0 and size
        // 42.
        await File.WriteAllBytesAsync(Path.Join(server.DownloadsFolder, "OSCLink-2.1.0+abcdef0.zip"), new byte[42]);
        var info = await new DownloadsApiClient(http).GetWindowsInfoAsync();

        Assert.Equal((true, 42L, new Version(2, 1, 0), "abcdef0"), (info.Exists, info.Size, info.Version, info.Build));
        // The reported Url is served by the same server and returns the whole file.
        Assert.Equal(42, (await http.GetByteArrayAsync(info.Url)).Length);
        Assert.Equal(SharedConstants.ApiVersion, await http.GetFromJsonAsync<int>("api/status/ApiVersion"));
    }
}
