using Bunit;
using Microsoft.AspNetCore.Components;
using Zenvolin.VRC.OSCLink.Razor.Components.Menus;
using Zenvolin.VRC.OSCLink.Razor.Components.Sessions;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Tests.Razor;

public class MenuTests : RazorTestContext
{
    private static MenuDescriptor Descriptor() => new()
    {
        Menus =
        [
            new() { Id = "root", Controls = [
                new() { Name = "Hat", Type = MenuControlType.Toggle, Parameter = "Hat", Value = 1 },
                new() { Name = "Outfit", Type = MenuControlType.SubMenu, SubMenu = "outfit" },
            ] },
            new() { Id = "outfit", Controls = [new() { Name = "Shoes", Type = MenuControlType.Toggle, Parameter = "Shoes", Value = 1 }] },
        ],
        Resources = [],
    };

    private static string[] Labels(IRenderedComponent<MenuView> cut)
        => cut.FindAll(".menu-controls .menu-control-label").Select(x => x.TextContent).ToArray();

    private static void ClickControl(IRenderedComponent<MenuView> cut, string label)
        => cut.FindAll(".menu-controls .menu-control").Single(x => x.QuerySelector(".menu-control-label")!.TextContent == label).Click();

    [Fact]
    public async Task MenuView_EntersFoldersAndComesBackThroughTheBreadcrumbs()
    {
        await OfflineSessionAsync();
        var cut = Render<MenuView>(p => p.Add(x => x.Menu, new MenuViewModel(ResourceAssetCollection.Empty, Descriptor())));
        Assert.Equal(["Tools", "Expressions"], Labels(cut));

        ClickControl(cut, "Expressions");
        Assert.Equal(["Hat", "Outfit"], Labels(cut));
        ClickControl(cut, "Outfit");
        Assert.Equal(["Shoes"], Labels(cut));
        Assert.Equal("Outfit", cut.Find(".breadcrumb-item.active").TextContent);

        cut.FindAll(".breadcrumb-item.link").First().Click();
        Assert.Equal(["Tools", "Expressions"], Labels(cut));
    }

    [Fact]
    public async Task ToggleControl_WritesItsParameterThroughTheSession()
    {
        var client = await OfflineSessionAsync(("Hat", "T", false));
        var written = new List<StatePropertyUpdateModel>();
        client.StatePropertyUpdated += (model, _) => written.Add(model);
        var cut = Render<MenuView>(p => p.Add(x => x.Menu, new MenuViewModel(ResourceAssetCollection.Empty, Descriptor())));

        ClickControl(cut, "Expressions");
        ClickControl(cut, "Hat");

        var update = Assert.Single(written, x => x.Path == "/avatar/parameters/Hat");
        Assert.True(update.Write);
        Assert.Equal([true], client.Session!.State.Properties["/avatar/parameters/Hat"].Value);
    }

    [Fact]
    public async Task StatePropertyEditView_WritesTheEditedValue()
    {
        var client = await OfflineSessionAsync(("Size", "f", 0.25f), ("Hat", "T", false));
        var state = client.Session!.State.Properties;
        var size = Render<StatePropertyEditView>(p => p.Add(x => x.Address, "/avatar/parameters/Size").Add(x => x.Property, state["/avatar/parameters/Size"]));
        var hat = Render<StatePropertyEditView>(p => p.Add(x => x.Address, "/avatar/parameters/Hat").Add(x => x.Property, state["/avatar/parameters/Hat"]));

        size.Find("input[type=number]").Change("75");
        hat.Find("button").Click();

        Assert.Equal([0.75f], state["/avatar/parameters/Size"].Value);
        Assert.Equal([true], state["/avatar/parameters/Hat"].Value);
        Assert.Contains("btn-success", hat.Find("button").ClassName);
    }
}
