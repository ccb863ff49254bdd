/*
 * Renders a configurable element that acts as a drop target and passes browser drag events to
 * Blazor. After the first render it imports a JavaScript module and registers the rendered element
 * with a .NET object reference, so script can call the three JSInvokable notify methods. Drag-over
 * stores the latest event args and lets OnDragOver decide acceptance, accepting by default. It
 * re-renders only when WithContext is used. Drag-leave and drag-end clear the stored args, and
 * Dispose unregisters the element and releases the object reference.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Zenvolin.VRC.OSCLink.Razor.Components.DragDrop;

public class DropArea : ComponentBase, IDisposable
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) =>
        __builder.AddContent(0, RenderContent());
    
    [Parameter] public string Tags { get; set; } = "";
    [Parameter] public string Element { get; set; } = "div";
    
    [Parameter] public EventCallback<DropEventArgs> OnDragOver { get; set; }
    [Parameter] public EventCallback<DropEventArgs> OnDragLeave { get; set; }
    [Parameter] public EventCallback<DropEventArgs> OnDragEnd { get; set; }

    [Parameter] public RenderFragment ChildContent { get; set; } = null!;
    
    /// <summary>Include the latest event args for the current drag</summary>
    [Parameter] public RenderFragment<DropEventArgs?>? WithContext { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IDictionary<string, object>? AdditionalAttributes { get; set; }
    
    public ElementReference ElementReference { get; private set; }
    
    [Inject] private IJSRuntime Js { get; set; } = null!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Registration waits for the first render because ElementReference is only captured
            // once the element exists. module and objRef are kept so Dispose can undo the
            // registration.
            module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/Zenvolin.VRC.OSCLink.Razor/ts/dragDrop.js");
            objRef = DotNetObjectReference.Create(this);
            await module.InvokeVoidAsync("registerDropZone", ElementReference, objRef);
        }
    }
    
    private RenderFragment RenderContent() => builder =>
    {
        var seq = 0;
        
        builder.OpenElement(seq++, Element);
        builder.AddAttribute(seq++, "data-droparea", Tags);
        builder.AddMultipleAttributes(seq++, AdditionalAttributes!);
        builder.AddElementReferenceCapture(seq++, e => ElementReference = e);
        
        // WithContext takes priority over ChildContent and receives the latest drag-over args, or
        // null when no drag is over the area.
        if (WithContext != null)
            builder.AddContent(1, WithContext(lastEvent));
        else
            builder.AddContent(2, ChildContent);
        builder.CloseElement();
    };

    private Microsoft.JSInterop.DotNetObjectReference<DropArea>? objRef;
    private Microsoft.JSInterop.IJSObjectReference? module;
    
    private DropEventArgs? lastEvent;

    [JSInvokable]
    public async Task<bool?> NotifyDragOver(DropEventArgs e)
    {
        // With no OnDragOver handler every drag-over is accepted. Otherwise the handler must set
        // Accepted, and null is returned to script if it leaves it unset.
        lastEvent = e;
        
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
        // Clearing lastEvent and redrawing removes any drag-dependent content rendered by
        // WithContext.
        lastEvent = default;
        Redraw();
        return OnDragLeave.InvokeAsync(e);
    }

    [JSInvokable]
    public Task NotifyDragEnd(DropEventArgs e)
    {
        // Unlike drag-leave, this does not call Redraw, so WithContext output keeps its last state
        // until something else re-renders.
        lastEvent = default;
        return OnDragEnd.InvokeAsync(e);
    }

    private void Redraw()
    {
        if (WithContext != null) StateHasChanged();
    }

    public void Dispose()
    {
        module?.InvokeVoidAsync("unregisterDropZone", ElementReference).AsTask();
        objRef?.Dispose();
    }
}
