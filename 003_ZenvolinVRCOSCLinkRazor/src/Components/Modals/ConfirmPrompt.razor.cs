/*
 * Shows a confirmation modal for an item and lets the caller await the user's answer. Prompt
 * stores the item, makes the modal visible and returns a task that Confirm completes with true and
 * Cancel with false, both wired to the footer buttons. Each new Prompt call cancels the pending
 * task before replacing it, and disposing cancels the one in flight. The render tree wraps Modal
 * with the title, visibility, extra attributes, the child content rendered against the stored
 * item, and the footer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Modals;

public partial class ConfirmPrompt<T> : ComponentBase, IDisposable
{
    private TaskCompletionSource<bool> tcs = new();

    private T? state;

    [Parameter]
    public RenderFragment<T>? ChildContent { get; set; }

    [Parameter]
    public string Title { get; set; } = "Are you sure?";

    [Parameter(CaptureUnmatchedValues = true)]
    public IDictionary<string, object>? AdditionalAttributes { get; set; }

    private bool isVisible;

    public async Task<bool> Prompt(T item)
    {
        // A caller still awaiting an earlier prompt gets a cancelled task instead of waiting
        // forever.
        tcs.TrySetCanceled();
        tcs = new TaskCompletionSource<bool>();

        state = item;
        isVisible = true;
        StateHasChanged();

        return await tcs.Task;
    }

    private void Cancel()
    {
        // No StateHasChanged is called here: the click callback is created with this component as
        // receiver, so Blazor re-renders it after the handler and the modal hides.
        tcs.TrySetResult(false);
        isVisible = false;
    }

    private void Confirm()
    {
        tcs.TrySetResult(true);
        isVisible = false;
    }

    public void Dispose()
    {
        tcs.TrySetCanceled();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "Title", Title);
        builder.AddComponentParameter(2, "Show", isVisible);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        if (ChildContent != null)
            builder.AddComponentParameter(4, "ChildContent",
                (RenderFragment<Modal>)(_ => content => content.AddContent(5, ChildContent?.Invoke(state!))));
        builder.AddComponentParameter(6, "Footer", (RenderFragment<Modal>)(_ => RenderFooter));
        builder.CloseComponent();
    }

    private void RenderFooter(RenderTreeBuilder footer)
    {
        footer.OpenElement(0, "button");
        footer.AddAttribute(1, "class", "btn btn-secondary");
        footer.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        footer.AddContent(3, "Cancel");
        footer.CloseElement();
        footer.AddMarkupContent(4, "\r\n            ");
        footer.OpenElement(5, "button");
        footer.AddAttribute(6, "class", "btn btn-primary");
        footer.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
        footer.AddContent(8, "Confirm");
        footer.CloseElement();
    }

}
