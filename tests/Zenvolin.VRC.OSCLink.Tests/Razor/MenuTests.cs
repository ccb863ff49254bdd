/*
 * Renders the menu view, the session connector and the property editor against an offline session
 * from OfflineSessionAsync. The tests click through the rendered markup and check both the labels
 * shown and the values written into the session state. Menu controls write parameters through the
 * session client, so these tests assert on the session's property values rather than on component
 * fields.
 */
using System.Reflection;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.VRC.OSCLink.Razor.Components.Menus;
using Zenvolin.VRC.OSCLink.Razor.Components.Sessions;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Tests.Razor;

public class MenuTests : RazorTestContext
{
    /// <summary>
    /// Both Outfit and Again open the outfit submenu, but only Outfit is bound to a parameter.
    /// Opening Outfit writes value 1, and leaving its folder writes 0 back.
    /// </summary>
    private static MenuDescriptor Descriptor() => new()
    {
        Menus =
        [
            new() { Id = "root", Controls = [
                new() { Name = "Hat", Type = MenuControlType.Toggle, Parameter = "Hat", Value = 1 },
                new() { Name = "Outfit", Type = MenuControlType.SubMenu, SubMenu = "outfit", Parameter = "Outfit", Value = 1 },
                new() { Name = "Again", Type = MenuControlType.SubMenu, SubMenu = "outfit" },
            ] },
            new() { Id = "outfit", Controls = [new() { Name = "Shoes", Type = MenuControlType.Toggle, Parameter = "Shoes", Value = 1 }] },
        ],
        Resources = [],
    };

    /// <summary>
    /// Returns the labels of the folder currently shown, in render order.
    /// </summary>
    private static string[] Labels(IRenderedComponent<MenuView> cut)
        => cut.FindAll(".menu-controls .menu-control-label").Select(x => x.TextContent).ToArray();

    private static void ClickControl(IRenderedComponent<MenuView> cut, string label)
        => cut.FindAll(".menu-controls .menu-control").Single(x => x.QuerySelector(".menu-control-label")!.TextContent == label).Click();

    [Fact]
    public async Task MenuView_EntersFoldersAndComesBackThroughTheBreadcrumbs()
    {
        // Outfit starts as an integer parameter set to 0.
        var client = await OfflineSessionAsync(("Outfit", "i", 0));
        // What a circuit ends on: an exception that escapes to the renderer's dispatcher.
        var unhandled = new List<object>();
        // The dispatcher's UnhandledException event is non-public. Its add accessor is invoked
        // through reflection so that escaping exceptions are collected instead of lost.
        typeof(Microsoft.AspNetCore.Components.Dispatcher).GetEvent("UnhandledException", BindingFlags.NonPublic | BindingFlags.Instance)!.AddMethod!
            .Invoke(Renderer.Dispatcher, [(UnhandledExceptionEventHandler)((_, e) => unhandled.Add(e.ExceptionObject))]);
        var cut = Render<MenuView>(p => p.Add(x => x.Menu, new MenuViewModel(ResourceAssetCollection.Empty, Descriptor())));
        // Before any folder is entered, the root shows Tools and Expressions. The descriptor's
        // root menu sits under Expressions.
        Assert.Equal(["Tools", "Expressions"], Labels(cut));

        ClickControl(cut, "Expressions");
        Assert.Equal(["Hat", "Outfit", "Again"], Labels(cut));
        ClickControl(cut, "Outfit");
        Assert.Equal(["Shoes"], Labels(cut));
        Assert.Equal("Outfit", cut.Find(".breadcrumb-item.active").TextContent);

        // Going back while the open folder's parameter is still being written, then into a second
        // folder that opens the same submenu.
        cut.FindAll(".breadcrumb-item.link")[1].Click();
        // A second folder that opens the same submenu shows the same controls.
        ClickControl(cut, "Again");
        Assert.Equal(["Shoes"], Labels(cut));
        // The delay lets any pending parameter write finish, so an exception it raises reaches the
        // list before the check.
        await Task.Delay(200);
        Assert.Empty(unhandled);
        cut.FindAll(".breadcrumb-item.link").First().Click();
        Assert.Equal(["Tools", "Expressions"], Labels(cut));
        // After returning to the root, Outfit is back to 0, written when its folder was left.
        Assert.Equal([0], client.Session!.State.Properties["/avatar/parameters/Outfit"].Value);
    }

    /// <summary>
    /// A known colour name becomes a span with its hex colour. An unknown colour tag is dropped and
    /// only its inner text is kept.
    /// </summary>
    [Theory]
    [InlineData("<color=red>Red</color> hat", "<span style=\"color: #ff0000\">Red</span> hat")]
    [InlineData("<color=nope>Hat</color>", "Hat")]
    public void ControlNames_TurnColourTagsIntoSpansThatEndAtTheirClosingTag(string name, string html)
        => Assert.Equal(html, MenuControlExtensions.SanitizeMarkup(name, false).Value);

    [Fact]
    public async Task ToggleControl_WritesItsParameterThroughTheSession()
    {
        var client = await OfflineSessionAsync(("Hat", "T", false));
        var written = new List<StatePropertyUpdateModel>();
        // The session raises this event for the local client's own writes too, which is what lets
        // the toggle's write be observed here.
        client.StatePropertyUpdated += (model, _) => written.Add(model);
        var cut = Render<MenuView>(p => p.Add(x => x.Menu, new MenuViewModel(ResourceAssetCollection.Empty, Descriptor())));

        ClickControl(cut, "Expressions");
        ClickControl(cut, "Hat");

        // A single toggle click yields exactly one Hat update, flagged Write, and the local state
        // flips from false to true.
        var update = Assert.Single(written, x => x.Path == "/avatar/parameters/Hat");
        Assert.True(update.Write);
        Assert.Equal([true], client.Session!.State.Properties["/avatar/parameters/Hat"].Value);
    }

    [Fact]
    public async Task SessionConnector_OpenedAgainWithTheJoinedSessionsLink_StaysInIt()
    {
        var client = await OfflineSessionAsync();
        // The URL fragment carries the id of the session the client has already joined. The
        // connector must keep that session instead of dropping it.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/#" + client.Session!.Id);

        var cut = Render<SessionConnector>();

        // WaitForAssertion is used because the input is filled in by a later asynchronous render.
        cut.WaitForAssertion(() => Assert.Equal(client.Session?.Id, cut.Find("input").GetAttribute("value")));
        Assert.True(client.Joined);
        Assert.Equal("Disconnect", cut.Find("button").TextContent);
    }

    [Fact]
    public async Task StatePropertyEditView_WritesTheEditedValue()
    {
        var client = await OfflineSessionAsync(("Size", "f", 0.25f), ("Hat", "T", false));
        var state = client.Session!.State.Properties;
        var size = Render<StatePropertyEditView>(p => p.Add(x => x.Address, "/avatar/parameters/Size").Add(x => x.Property, state["/avatar/parameters/Size"]));
        var hat = Render<StatePropertyEditView>(p => p.Add(x => x.Address, "/avatar/parameters/Hat").Add(x => x.Property, state["/avatar/parameters/Hat"]));

        // Entering 75 in the number input stores 0.75f, so the float value is edited as a
        // percentage.
        size.Find("input[type=number]").Change("75");
        hat.Find("button").Click();

        Assert.Equal([0.75f], state["/avatar/parameters/Size"].Value);
        Assert.Equal([true], state["/avatar/parameters/Hat"].Value);
        // Once Hat is true, its button carries the btn-success class.
        Assert.Contains("btn-success", hat.Find("button").ClassName);
    }
}
