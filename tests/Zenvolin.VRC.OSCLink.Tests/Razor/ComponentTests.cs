/*
 * Renders the library's confirm prompt, draggable list and tab manager with bUnit and drives them
 * the way a user would. Each test checks what the component reports back: the prompt's answer, the
 * reorder indexes, or the selected tab index. The list measures its rows through a JS module. That
 * module is mocked with fixed boxes, so drop positions resolve without a browser.
 */
using System.Drawing;
using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Zenvolin.VRC.OSCLink.Razor.Components.DragDrop;
using Zenvolin.VRC.OSCLink.Razor.Components.Lists;
using Zenvolin.VRC.OSCLink.Razor.Components.Modals;
using Zenvolin.VRC.OSCLink.Razor.Components.Tabs;

namespace Zenvolin.VRC.OSCLink.Tests.Razor;

public class ComponentTests : RazorTestContext
{
    [Fact]
    public async Task ConfirmPrompt_ResolvesTrueOnConfirmAndFalseOnCancel()
    {
        var cut = Render<ConfirmPrompt<string>>(p => p.Add(x => x.ChildContent, item => $"Delete {item}?"));
        Assert.Empty(cut.FindAll(".modal"));

        Task<bool> answer = null!;
        // Prompt runs on the renderer's dispatcher because it opens the modal and re-renders. The
        // returned task stays pending until a footer button is clicked.
        await cut.InvokeAsync(() => { answer = cut.Instance.Prompt("Hat"); });
        Assert.Contains("Delete Hat?", cut.Find(".modal-body").TextContent);
        cut.FindAll(".modal-footer button").Single(x => x.TextContent == "Confirm").Click();
        Assert.True(await answer);
        Assert.Empty(cut.FindAll(".modal"));

        await cut.InvokeAsync(() => { answer = cut.Instance.Prompt("Shoes"); });
        cut.FindAll(".modal-footer button").Single(x => x.TextContent == "Cancel").Click();
        Assert.False(await answer);
    }

    [Fact]
    public async Task DraggableList_ReportsTheDraggedRowAndItsNewIndex()
    {
        // The three mocked rows are stacked 20 px high: y 0–20, 20–40 and 40–60.
        JSInterop.SetupModule("./_content/Zenvolin.VRC.OSCLink.Razor/ts/helpers.js")
            .Setup<RectangleF[]>("getBoundingBoxes", _ => true)
            .SetResult([new(0, 0, 100, 20), new(0, 20, 100, 20), new(0, 40, 100, 20)]);
        ListReorderedEventArgs? reordered = null;
        var cut = Render<DraggableList<string>>(p => p
            .Add(x => x.Items, ["a", "b", "c"])
            .Add(x => x.Reordered, e => reordered = e)
            .Add(x => x.ChildContent, item => $"<span>{item.Value}</span>"));

        // Each row's drop key appears only as the suffix of a data-dropvalue- attribute. It is
        // read back so the fake drag data names the first row with value 0.
        var key = cut.Find("[data-draggable]").Attributes.Single(x => x.Name.StartsWith("data-dropvalue-")).Name["data-dropvalue-".Length..];
        // ClientY 50 lies inside the third box (40–60). The list reports row 0 moving to index 1,
        // and Rearrange turns a, b, c into b, a, c.
        var drag = new DropEventArgs { ClientX = 10, ClientY = 50, Data = JsonDocument.Parse($$"""{"{{key}}":0}""").RootElement };
        var area = cut.FindComponent<DropArea>().Instance;
        await cut.InvokeAsync(() => area.NotifyDragOver(drag));
        // While a drag is over the list, exactly one drop area is rendered.
        Assert.Single(cut.FindAll(".droparea"));
        await cut.InvokeAsync(() => area.NotifyDragEnd(drag));

        Assert.Equal((0, 1), (reordered!.OldIndex, reordered.NewIndex));
        var items = new List<string> { "a", "b", "c" };
        reordered.Rearrange(items);
        Assert.Equal(["b", "a", "c"], items);
    }

    [Fact]
    public void TabManager_SwitchesTabsAndReportsTheSelectedTab()
    {
        var selected = -1;
        var cut = Render<TabManager>(p => p
            .Add(x => x.SelectedTab, 0)
            .Add(x => x.SelectedTabChanged, (int v) => selected = v)
            .AddChildContent<Tab>(t => t.Add(x => x.Name, "Session").AddChildContent("<p id=session>s</p>"))
            .AddChildContent<Tab>(t => t.Add(x => x.Name, "Debug").AddChildContent("<p id=debug>d</p>")));

        Assert.NotNull(cut.Find("#session"));
        // Clicking the Debug header reports index 1 through SelectedTabChanged and renders only
        // the selected tab's content.
        cut.FindAll(".tab-header-item").Single(x => x.TextContent.Trim() == "Debug").Click();

        Assert.Equal(1, selected);
        Assert.NotNull(cut.Find("#debug"));
        Assert.Empty(cut.FindAll("#session"));
    }
}
