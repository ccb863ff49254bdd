/*
 * Tests the shared utilities. Abstract enums read and write JSON by their value. Coroutine types
 * run asynchronous work one call at a time. Like matches wildcard patterns. JsonContainer wraps
 * content with a type and version and migrates older versions on read.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Zenvolin.Utilities;
using Zenvolin.Utilities.Jobs;
using Zenvolin.Utilities.Json;
using Zenvolin.Utilities.Json.Migrations;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Tests.Foundation;

public class UtilitiesTests
{
    [Fact]
    public void AbstractEnums_RoundTripThroughJsonByValue()
    {
        // Theme writes its string value. Reading it back returns the same instance, and an
        // explicit cast to string gives the value.
        Assert.Equal("\"dark\"", JsonSerializer.Serialize(Theme.Dark));
        Assert.Same(Theme.Light, JsonSerializer.Deserialize<Theme>("\"light\""));
        Assert.Equal("light", (string)Theme.Light);

        // StateHubReturnCode uses numbers, so it is written and read as a bare number.
        Assert.Equal("1", JsonSerializer.Serialize(StateHubReturnCode.SessionNotFound));
        Assert.Same(StateHubReturnCode.Offline, JsonSerializer.Deserialize<StateHubReturnCode>("2"));
        // An unknown value reads as null, with no exception.
        Assert.Null(JsonSerializer.Deserialize<Theme>("\"blue\""));
    }

    [Fact]
    public async Task BatchingCoroutine_RunsOneBatchAtATime_AndAwaitWaitsForEveryPushedItem()
    {
        var batches = new List<int[]>();
        var running = 0;
        var overlapped = false;
        // The handler counts how many calls are running and sets overlapped if two run at once.
        // The 30 ms delay keeps each call open long enough for an overlap to show.
        var coroutine = new BatchingCoroutine<int>(async (items, _) =>
        {
            overlapped |= Interlocked.Increment(ref running) > 1;
            await Task.Delay(30);
            lock (batches)
                batches.Add([.. items]);
            Interlocked.Decrement(ref running);
        }) { Timeout = TimeSpan.Zero };

        // Item 1 starts a batch on its own. Items 2 to 5 arrive while that batch waits out its
        // delay, so they form the second batch together.
        coroutine.Push(1);
        for (var i = 2; i <= 5; i++)
            coroutine.Push(i);
        // The await finishes only after every pushed item has been handled.
        await coroutine;

        Assert.False(overlapped);
        Assert.Equal([1], batches[0]);
        Assert.Equal([2, 3, 4, 5], batches[1]);
        await coroutine.DisposeAsync();
    }

    [Fact]
    public async Task Coroutine_LastPushedStateWins()
    {
        var seen = new List<int>();
        // The gate holds the call for state 1, so states 2 and 3 are pushed while it is still
        // running.
        var gate = new TaskCompletionSource();
        var coroutine = new Coroutine<int>(async (state, _) =>
        {
            seen.Add(state);
            if (state == 1)
                await gate.Task;
        });

        // While state 1 is blocked, state 3 replaces state 2, so only the newest pending state
        // runs next and seen is [1, 3].
        coroutine.Push(1);
        coroutine.Push(2);
        coroutine.Push(3);
        gate.SetResult();
        await coroutine;

        Assert.Equal([1, 3], seen);
    }

    [Theory]
    [InlineData("_Internal/SaveSlot/Float", "_Internal/*/Float", true)]
    [InlineData("Hat", "H?t", true)]
    [InlineData("Hats", "H?t", false)]
    [InlineData("Body/Arms", "Body/*", true)]
    [InlineData("Bodysuit", "Body/*", false)]
    [InlineData("a.b", "a?b", true)]
    [InlineData("axb", "a.b", false)]
    public void Like_MatchesWildcardsOverTheWholeText(string text, string pattern, bool expected)
        => Assert.Equal(expected, text.Like(pattern));

    /// <summary>
    /// The Identifier is the Type string written into the container.
    /// </summary>
    [JsonContent(Identifier = "test-content")]
    public record Content(string Name, int Count);

    /// <summary>
    /// Registered for Content at version 2. It turns version 1 content into version 2 by renaming
    /// Title to Name.
    /// </summary>
    [JsonContentMigration(typeof(Content), 2)]
    public class RenameTitleMigrator : IJsonContentMigrator
    {
        public JsonNode? Migrate(JsonNode? content)
        {
            // Expects the content to be an object that holds a string Title.
            var obj = content!.AsObject();
            obj["Name"] = obj["Title"]!.GetValue<string>();
            obj.Remove("Title");
            return obj;
        }
    }

    [Fact]
    public void JsonContainer_MigratesOlderContentToTheCurrentVersion()
    {
        var stored = """{"Type":"test-content","Version":1,"Content":{"Title":"Hat","Count":3}}""";

        // The stored version 1 content passes through the migrator before it is bound to Content.
        Assert.Equal(new Content("Hat", 3), JsonContainer.Deserialize<Content>(stored));

        var written = JsonContainer.Create(new Content("Cap", 1));
        // Create stamps the identifier and the current version, 2.
        Assert.Equal(("test-content", 2), (written.Type, written.Version));
        // A wrong Type and a version above the current one, such as 3, both throw
        // NotSupportedException.
        Assert.Throws<NotSupportedException>(() => (written with { Type = "other" }).Deserialize<Content>());
        Assert.Throws<NotSupportedException>(() => (written with { Version = 3 }).Deserialize<Content>());
    }
}
