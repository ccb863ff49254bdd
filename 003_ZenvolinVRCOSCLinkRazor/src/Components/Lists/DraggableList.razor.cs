/*
 * Wraps its rows in a DropArea and tags the list and each row with a random per-instance id.
 * DragOver ignores any event whose Data has no property named by that id. While a matching drag is
 * over the list, DragOver measures bounding boxes through JsHelpers and stores the row position
 * the pointer is above in dragAbove. The render then inserts a placeholder, sized to the dragged
 * element, before that row or after the last one. DragEnd turns dragAbove into a target index and
 * raises Reordered, and a sequence counter stops DragOver calls still in flight once a drag has
 * ended.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.Razor.Components.DragDrop;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Lists;

/// <summary>
/// Renders a DropArea whose rows can be dragged to new positions. It raises Reordered with the old
/// and new index but never reorders Items itself.
/// </summary>
public class DraggableList<T> : ComponentBase
{
    [Inject] private JsHelpers Js { get; set; } = null!;

    [Parameter, EditorRequired]
    public IEnumerable<T> Items { get; set; } = [];

    [Parameter] public string ListTags { get; set; } = "";
    [Parameter] public string ItemTags { get; set; } = "";

    [Parameter] public string ContainerElement { get; set; } = "div";
    [Parameter] public string RowElement { get; set; } = "div";

    [Parameter] public EventCallback<ListReorderedEventArgs> Reordered { get; set; }
    [Parameter] public RenderFragment<(int Index, T Value)> ChildContent { get; set; } = null!;

    [Parameter(CaptureUnmatchedValues = true)]
    public IDictionary<string, object> AdditionalAttributes { get; set; } = null!;

    /// <summary>
    /// The id appears in both tag lists and in each row's data-dropvalue attribute name. The Data
    /// property named by it also supplies the dragged row's index.
    /// </summary>
    private readonly string id = Guid.NewGuid().ToString();
    private string _listTags = "";
    private string _itemTags = "";

    /// <summary>
    /// This is captured from the rendered DropArea so DragOver can measure its element.
    /// </summary>
    private DropArea? list = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DropArea>(0);
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddComponentParameter(2, nameof(DropArea.Element), ContainerElement);
        builder.AddComponentParameter(3, nameof(DropArea.Tags), _listTags);
        // The callbacks are created with this component as receiver, so it re-renders after each
        // one and the placeholder follows dragAbove.
        builder.AddComponentParameter(4, nameof(DropArea.OnDragOver), EventCallback.Factory.Create<DropEventArgs>(this, DragOver));
        builder.AddComponentParameter(5, nameof(DropArea.OnDragLeave), EventCallback.Factory.Create<DropEventArgs>(this, DragLeave));
        builder.AddComponentParameter(6, nameof(DropArea.OnDragEnd), EventCallback.Factory.Create<DropEventArgs>(this, DragEnd));
        builder.AddAttribute(7, nameof(DropArea.ChildContent), (RenderFragment)(content =>
        {
            // For example, with three rows and dragAbove 1 the output is row 0, placeholder, row
            // 1, row 2. With dragAbove 3, a placeholder marked as accepting follows row 2.
            foreach (var item in data.Index())
            {
                if (item.Index == dragAbove)
                    content.AddContent(8, RenderDropArea(false));
                content.AddContent(9, RenderRow(item));
            }

            if (dragAbove == data.Count)
                content.AddContent(10, RenderDropArea(true));
        }));
        builder.AddComponentReferenceCapture(11, value => list = (DropArea)value);
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // Items is materialised once per parameter set, so Count and the row indexes stay
        // consistent during a render. Non-collections are copied to an array.
        data = Items is ICollection<T> coll
            ? coll
            : Items.ToArray();

        // The instance id always leads each tag string, and the caller's tags follow after a
        // comma.
        _listTags = ",".JoinNotEmpty(id, ListTags);
        _itemTags = ",".JoinNotEmpty(id, ItemTags);
    }

    RenderFragment RenderRow((int index, T value) item) => (builder) =>
    {
        builder.OpenElement(0, RowElement);
        builder.AddAttribute(1, "class", "hide-dragover");
        builder.AddAttribute(2, "data-draggable", _itemTags);
        // The attribute value is the row's index within data.
        builder.AddMultipleAttributes(3, [
            new KeyValuePair<string, object>($"data-dropvalue-{id}", item.index)
        ]);
        builder.AddContent(4, ChildContent, item);
        builder.CloseElement();
    };

    private RectangleF draggedSize = new RectangleF();
    /// <summary>
    /// This sizes the placeholder to the element currently being dragged.
    /// </summary>
    private string DropAreaStyle => $"width: {draggedSize.Width}px; height: {draggedSize.Height}px";

    RenderFragment RenderDropArea(bool accept) => (builder) =>
    {
        builder.OpenElement(0, RowElement);
        builder.AddAttribute(1, "class", "droparea");
        builder.AddAttribute(2, "style", DropAreaStyle);
        if (accept) builder.AddAttribute(3, "data-accept", "true");
        builder.CloseElement();
    };

    private ICollection<T> data = [];
    /// <summary>
    /// -1 means no drag is over this list. Otherwise it is the position the placeholder occupies,
    /// from 0 up to data.Count.
    /// </summary>
    private volatile int dragAbove = -1;

    private RectangleF[] itemSizes = [];

    /// <summary>
    /// DragEnd increments this, and a DragOver that captured an older value stops changing
    /// dragAbove.
    /// </summary>
    private volatile int sequence;
    private bool measureAgain;
    
    private async Task DragOver(DropEventArgs e)
    {
        if (!e.HasKey(id))
            return;

        var seq = sequence;

        // data-drop is present, so this should always be true
        e.Accepted = true;

        draggedSize = e.DraggedSize;

        // Boxes are fetched on the first drag-over of a drag. They are fetched again while
        // measureAgain is set, which holds as long as no more boxes than rows were returned.
        if (dragAbove == -1 || measureAgain)
        {
            var sizes = await Js.GetBoundingBoxes(list!.ElementReference);
            itemSizes = sizes;
            measureAgain = sizes.Length <= data.Count;
        }

        // The scan orders boxes by bottom, then right edge. dragAbove becomes the first box whose
        // bottom and right lie at or beyond the pointer, or the last box scanned if none does.
        // With bottoms 40, 80 and 120 and ClientY 90, it stops at index 2.
        foreach (var (current, size) in itemSizes.Index()
                     .OrderBy(x => x.Item2.Bottom)
                     .ThenBy(x => x.Item2.Right))
        {
            if (seq != sequence)
                return; // A new event was fired since starting this method
            dragAbove = current;
            if (size.Bottom >= e.ClientY && size.Right >= e.ClientX)
                break;
        }
    }

    private void DragLeave(DropEventArgs e)
    {
        dragAbove = -1;
    }

    private async Task DragEnd(DropEventArgs e)
    {
        // The increment comes before the early return, so a pending DragOver abandons its result
        // even when the drop missed this list.
        Interlocked.Increment(ref sequence);

        if (dragAbove == -1) return; // Not actually dropped into this area

        var newIndex = dragAbove;
        // This reads the dragged row's index from the Data property named by id, giving -1 if it
        // is absent.
        var index = e.GetKeyedValue(id, -1);
        
        // Moving row 1 to dragAbove 3 gives newIndex 2, since rows after the removed one shift up.
        // Moving row 3 to dragAbove 1 keeps 1.
        if (index < newIndex)
            newIndex--; // Items < n should be at the same position after dropping

        dragAbove = -1;

        await Reordered.InvokeAsync(new ListReorderedEventArgs(index, newIndex));
    }
}
