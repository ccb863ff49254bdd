/*
 * Renders a reorderable list inside a DropArea. Each item is a draggable div tagged with a
 * per-instance id and carries its index as a drop value keyed by that id. While a matching drag
 * hovers, DragOver measures boxes through JS and sets dragAbove, and the render inserts a
 * placeholder, sized like the dragged element, at that slot. DragEnd turns the hovered slot and
 * the dragged index into old and new indices and raises Rearranged; DataSource itself is not
 * reordered here. A sequence counter stops an unfinished DragOver from writing state after the
 * drag ends.
 */
using System.Drawing;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.Utilities;
using Zenvolin.Utilities.Formatting;
using Zenvolin.VRC.OSCLink.Razor.Components.DragDrop;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Lists;

public class ListReorderedEventArgs(int oldIndex, int newIndex) : EventArgs {
    public int OldIndex { get; } = oldIndex;
    public int NewIndex { get; } = newIndex;
}

public class DraggableList<T> : ComponentBase {
    [Inject]
    private JsHelpers Js { get; set; } = null!;

    [Parameter, EditorRequired]
    public IReadOnlyCollection<T> DataSource { get; set; } = [];

    [Parameter]
    public EventCallback<ListReorderedEventArgs> Rearranged { get; set; }

    [Parameter]
    public RenderFragment<(int Index, T Item)>? ChildContent { get; set; }

    [Parameter]
    public string ListTags { get; set; } = "";
    
    [Parameter]
    public string ItemTags { get; set; } = "";

    [Parameter(CaptureUnmatchedValues = true)]
    public IDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Unique per instance, so HasKey(id) ignores drags whose payload does not carry this list's
    /// key.
    /// </summary>
    private readonly string id = Guid.NewGuid().ToString();
    
    private string _listTags = "";
    private string _itemTags = "";

    private DropArea list = null!;
    private RectangleF[] itemSizes = [];
    private RectangleF draggedSize = new();
    /// <summary>
    /// -1 means no matching drag is hovering; otherwise it is the slot the placeholder is drawn
    /// before, and Count draws it after the last item.
    /// </summary>
    private volatile int dragAbove = -1;
    /// <summary>
    /// Bumped by DragEnd; DragOver keeps a copy from before its await and stops once the two
    /// differ.
    /// </summary>
    private volatile int sequence;
    /// <summary>
    /// Set when the last measurement returned no more boxes than there are items, so the next
    /// DragOver measures again instead of using the cached boxes.
    /// </summary>
    private bool measureAgain;

    private string DropAreaStyle => $"width: {draggedSize.Width}px; height: {draggedSize.Height}px";

    protected override void BuildRenderTree(RenderTreeBuilder __builder) {
        __builder.OpenComponent<DropArea>(0);
        __builder.AddMultipleAttributes(1, AdditionalAttributes);
        __builder.AddComponentParameter(2, "Tags", _listTags);
        __builder.AddComponentParameter(3, "OnDragOver", EventCallback.Factory.Create<DropEventArgs>(this, DragOver));
        __builder.AddComponentParameter(4, "OnDragLeave", EventCallback.Factory.Create<DropEventArgs>(this, DragLeave));
        __builder.AddComponentParameter(5, "OnDragEnd", EventCallback.Factory.Create<DropEventArgs>(this, DragEnd));
        __builder.AddAttribute(6, "ChildContent", (RenderFragment)(__builder2 => {
            foreach (var item in DataSource.Index()) {
                if (item.Index == dragAbove) {
                    __builder2.OpenElement(7, "div");
                    __builder2.AddAttribute(8, "class", "droparea");
                    __builder2.AddAttribute(9, "style", DropAreaStyle);
                    __builder2.CloseElement();
                }

                __builder2.OpenElement(10, "div");
                __builder2.AddAttribute(11, "class", "hide-dragged");
                __builder2.AddAttribute(12, "data-draggable", _itemTags);
                __builder2.AddAttribute(13, "data-dropvalue-" + id, (object)item.Index);
                __builder2.AddContent(14, ChildContent?.Invoke(item));
                __builder2.CloseElement();
            }

            // The trailing placeholder appears only when the hover slot is past the last item, and
            // it also carries data-accept.
            if (dragAbove == DataSource.Count) {
                __builder2.OpenElement(15, "div");
                __builder2.AddAttribute(16, "class", "droparea");
                __builder2.AddAttribute(17, "style", DropAreaStyle);
                __builder2.AddAttribute(18, "data-accept", "true");
                __builder2.CloseElement();
            }
        }));
        __builder.AddComponentReferenceCapture(19, __value => list = (DropArea)__value);
        __builder.CloseComponent();
    }

    protected override void OnParametersSet() {
        // The instance id is always put first in the tag list, so this list's own items match its
        // drop area.
        _listTags = StringExtensions.JoinNotEmpty([id, ListTags], ",");
        _itemTags = StringExtensions.JoinNotEmpty([id, ItemTags], ",");
    }

    private async Task DragOver(DropEventArgs e) {
        // Drags without this list's id key in their payload are left unaccepted and change
        // nothing.
        if (!e.HasKey(id)) {
            return;
        }

        int seq = sequence;
        e.Accepted = true;
        draggedSize = e.DraggedSize;
        // Measures only at the start of a hover, or when the previous result was short, so
        // ordinary moves reuse the cached boxes.
        if (dragAbove == -1 || measureAgain) {
            var sizes = await Js.GetBoundingBoxes(list.Element);
            itemSizes = sizes;

            // Until the element yields more boxes than items, keep measuring on each move.
            measureAgain = itemSizes.Length <= DataSource.Count;
        }

        // Visits boxes by bottom edge, then right edge, setting dragAbove to each until one has
        // its bottom and right edges at or beyond the pointer. If none do, the last box wins. For
        // example, with bottoms 50, 100 and 150 and the pointer at Y 80, dragAbove ends at 1.
        foreach (var (i, rect) in itemSizes.Index().OrderBy(x => x.Item2.Bottom).ThenBy(x => x.Item2.Right)) {
            if (seq != sequence) {
                return;
            }

            dragAbove = i;
            if (rect.Bottom >= e.ClientY && rect.Right >= e.ClientX) {
                break;
            }
        }
    }

    private void DragLeave(DropEventArgs e) {
        dragAbove = -1;
    }

    private async Task DragEnd(DropEventArgs e) {
        // Incremented before anything else, so a DragOver still looping stops writing dragAbove.
        Interlocked.Increment(ref sequence);

        if (dragAbove == -1) {
            return;
        }

        var above = dragAbove;
        // Yields -1 when the payload lacks this list's key.
        var dragged = e.GetKeyedValue(id, -1);

        // Removing the dragged item shifts later slots up by one: dragging index 1 to slot 4 gives
        // new index 3.
        if (dragged < above) {
            above--;
        }

        // Cleared before raising Rearranged, so the next render draws no placeholder.
        dragAbove = -1;

        await Rearranged.InvokeAsync(new ListReorderedEventArgs(dragged, above));
    }
}
