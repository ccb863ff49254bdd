/*
 * Renders a div marked with Tags and lets a drag-and-drop script treat it as a drop zone. After
 * the first render it imports the script module and registers the element along with a .NET
 * reference, so the script can call the Notify methods. Drag-over stores the event and asks
 * OnDragOver whether to accept it, then returns that answer to the script. Leave and end clear the
 * stored event, and Dispose unregisters the element.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Diagnostics.CodeAnalysis;

namespace Zenvolin.VRC.OSCLink.Razor.Components.DragDrop;

public class DropArea : ComponentBase, IDisposable
{
    [Inject]
    private IJSRuntime Js { get; set; } = null!;

    [Parameter]
    public EventCallback<DropEventArgs> OnDragOver { get; set; }

    [Parameter]
    public EventCallback<DropEventArgs> OnDragLeave { get; set; }

    [Parameter]
    public EventCallback<DropEventArgs> OnDragEnd { get; set; }

    [Parameter]
    [SuppressMessage("Usage", "BL0007")]
    public RenderFragment ChildContent { get; set; } = null!;

    [Parameter]
    [SuppressMessage("Usage", "BL0007")]
    public RenderFragment<DropEventArgs>? WithContext { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IDictionary<string, object> AdditionalAttributes { get; set; } = null!;

    [Parameter]
    public string Tags { get; set; } = "";

    public ElementReference Element { get; private set; }

    private DotNetObjectReference<DropArea>? objRef;
    private IJSObjectReference? module;

    private DropEventArgs? lastEvent;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "data-droparea", Tags);
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        // The captured reference is what gets registered and later unregistered with the script
        // module.
        __builder.AddElementReferenceCapture(3, __value => { Element = __value; });
        if (WithContext != null)
        {
            // WithContext receives the most recent drag-over event, so its content can react to
            // what is being dragged.
            __builder.AddContent(4, WithContext(lastEvent!)!);
        }
        else
        {
            __builder.AddContent(5, ChildContent!);
        }

        __builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Registration happens once, and only after the element exists in the DOM and its
        // reference has been captured.
        if (firstRender)
        {
            module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/Zenvolin.VRC.OSCLink.Razor/ts/dragDrop.js");
            objRef = DotNetObjectReference.Create(this);
            await module.InvokeVoidAsync("registerDropZone", Element, objRef);
        }
    }

    [JSInvokable]
    public async Task<bool?> NotifyDragOver(DropEventArgs e)
    {
        lastEvent = e;
        // When no handler is bound, every drag-over is accepted; otherwise the handler decides by
        // setting Accepted, and that value is returned to the script.
        if (!OnDragOver.HasDelegate)
            e.Accepted = true;
        else
            await OnDragOver.InvokeAsync(e);
        Redraw();
        return e.Accepted;
    }

    [JSInvokable]
    public Task NotifyDragLeave(DropEventArgs e)
    {
        lastEvent = null;
        Redraw();
        return OnDragLeave.InvokeAsync(e);
    }

    [JSInvokable]
    public Task NotifyDragEnd(DropEventArgs e)
    {
        lastEvent = null;
        return OnDragEnd.InvokeAsync(e);
    }

    private void Redraw()
    {
        // Only WithContext output depends on lastEvent, so plain ChildContent is not re-rendered.
        if (WithContext != null) StateHasChanged();
    }

    public void Dispose()
    {
        // Dispose is synchronous, so the unregister call is started but not awaited.
        module?.InvokeVoidAsync("unregisterDropZone", Element).AsTask();
        objRef?.Dispose();
    }
}
