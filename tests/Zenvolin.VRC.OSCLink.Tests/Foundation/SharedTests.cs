/*
 * Tests the shared state and menu models. StateModel's JSON converts each property's value array
 * according to its OSC type tag. ApplyPropertyUpdate adds unknown paths and updates known ones.
 * MenuDescriptor's Walk and Find follow submenus by id. The menu fixture links back to the root,
 * so traversal has to cope with a cycle.
 */
using System.Text.Json;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Shared.Extensions;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Tests.Foundation;

public class SharedTests
{
    [Fact]
    public void StateModel_DeserializesValuesByTheirOscType()
    {
        var json = """
            {"avatarName":"A","properties":{
              "/avatar/parameters/Size":{"description":null,"oscType":"f","access":3,"value":[0.25]},
              "/avatar/parameters/Hat":{"description":null,"oscType":"T","access":3,"value":[true]},
              "/avatar/parameters/Mode":{"description":null,"oscType":"i","access":1,"value":[3]},
              "/avatar/change":{"description":null,"oscType":"s","access":3,"value":["avtr_x"]}}}
            """;

        // The web defaults map the camelCase JSON names onto the model's properties.
        var state = JsonSerializer.Deserialize<StateModel>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web))!;

        // The tag decides the CLR type: "f" gives 0.25f, "T" gives a bool, "i" gives an int and
        // "s" gives a string.
        Assert.Equal([0.25f], state.Properties["/avatar/parameters/Size"].Value);
        Assert.Equal([true], state.Properties["/avatar/parameters/Hat"].Value);
        Assert.Equal([3], state.Properties["/avatar/parameters/Mode"].Value);
        Assert.Equal(["avtr_x"], state.Properties["/avatar/change"].Value);
        // Access 1 maps to Read.
        Assert.Equal(StatePropertyAccess.Read, state.Properties["/avatar/parameters/Mode"].Access);
    }

    [Fact]
    public void ApplyPropertyUpdate_ChangesKnownPathsAndAddsNewOnes()
    {
        var state = new StateModel();
        var update = new StatePropertyUpdateModel { Path = "/avatar/parameters/Hat", OscType = "T", Value = [true] };

        Assert.Equal(StatePropertyUpdateType.Add, state.ApplyPropertyUpdate(update));
        // The second update changes the value to false, but the stored OscType stays "T" even
        // though the update says "F".
        Assert.Equal(StatePropertyUpdateType.Update, state.ApplyPropertyUpdate(update with { OscType = "F", Value = [false] }));
        Assert.Equal([false], state.Properties["/avatar/parameters/Hat"].Value);
        Assert.Equal("T", state.Properties["/avatar/parameters/Hat"].OscType);
        // A space in a name becomes an underscore, and the address is prefixed with
        // "/avatar/parameters/".
        Assert.Equal("/avatar/parameters/Hand_Gesture", "Hand Gesture".ParameterToAddress());
    }

    /// <summary>
    /// The root menu holds a submenu control with a markup name and a button. The outfit menu holds
    /// a toggle and a "Back" control that points to the root again.
    /// </summary>
    private static MenuDescriptor Menu() => new()
    {
        Menus =
        [
            new() { Id = "root", Controls = [
                new() { Name = "<b>Outfit</b>", Type = MenuControlType.SubMenu, SubMenu = "outfit" },
                new() { Name = "Mute", Type = MenuControlType.Button },
            ] },
            new() { Id = "outfit", Controls = [
                new() { Name = "Hat", Type = MenuControlType.Toggle, Parameter = "Hat" },
                new() { Name = "Back", Type = MenuControlType.SubMenu, SubMenu = "root" },
            ] },
        ],
    };

    [Fact]
    public void MenuWalk_VisitsEveryControlOnceWithItsPath()
    {
        // The walk is depth first: a submenu control comes first, then its children, then its next
        // sibling. "Back" is listed, but the root is not entered again. Paths keep the markup
        // names.
        var paths = Menu().Walk().Select(x => string.Join("/", x.Path)).ToList();

        Assert.Equal(["<b>Outfit</b>", "<b>Outfit</b>/Hat", "<b>Outfit</b>/Back", "Mute"], paths);

        var menu = Menu();
        // This overload looks up each submenu through the given resolver and yields the same
        // order.
        var viaInterface = menu.GetRoot().Walk(id => menu.Menus!.FirstOrDefault(x => x.Id == id)).Select(x => x.Control.Name);
        Assert.Equal(["<b>Outfit</b>", "Hat", "Back", "Mute"], viaInterface);
    }

    [Fact]
    public void MenuFind_FollowsFoldersByStrippedNames()
    {
        var menu = Menu();

        // Names are compared with markup stripped, so "Outfit" matches "<b>Outfit</b>".
        Assert.Equal("Hat", menu.Find(["Outfit", "Hat"])?.Parameter);
        // Once the path reaches a control that is not a submenu, the remaining segments are
        // ignored and that control is returned.
        Assert.Equal("Mute", menu.Find(["Mute", "ignored"])?.Name);
        // A name that is missing gives null, and so does an empty path.
        Assert.Null(menu.Find(["Outfit", "Shoes"]));
        Assert.Null(menu.Find([]));
    }
}
