using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Modals;

/// <summary>
///  Provides a wizard-style prompt that allows the initiator to provide an input value
///  from which the prompt provides the specified return value.
///  <br/><br/>
///  This component is centered around the <see cref="Show"/> method, which initiates the
///  prompt and provides a <see cref="Task{TResult}"/> that resolves when a return value is submitted.
///  <br/><br/>
///  
///  <see cref="Show"/> may only be run once at a time. The behavior of invoking this
///  member when the returned task hasn't resolved yet is undefined.
/// </summary>
/// <typeparam name="TIn">The input value type.</typeparam>
/// <typeparam name="TOut">The output value type.</typeparam>
public partial class Prompt<TIn, TOut> : ComponentBase, IDisposable
{
    private TaskCompletionSource<TOut> tcs = new();

    private bool _visible;
    private PromptContext<TIn, TOut>? _context;

    [Parameter]
    public RenderFragment<PromptContext<TIn, TOut>>? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Shows the prompt window and waits for a result.
    /// </summary>
    /// <param name="item">The input value.</param>
    /// <returns>The output value.</returns>
    public Task<TOut> Show(TIn item)
    {
        // Any unfinished earlier Show is cancelled so its awaiter does not hang; the documented
        // rule still treats overlapping calls as undefined.
        tcs.TrySetCanceled();
        tcs = new TaskCompletionSource<TOut>();

        // A fresh context per call ties the Submit and Cancel callbacks to this component's
        // current completion source.
        _context = new PromptContext<TIn, TOut>(item, Submit, Cancel);
        _visible = true;
        StateHasChanged();

        // Returned without awaiting so the caller owns the continuation; cancellation surfaces as
        // a cancelled task.
        return tcs.Task;
    }

    private void Cancel()
    {
        _visible = false;
        tcs.TrySetCanceled();
        // Explicit re-render because submit or cancel may be triggered outside a component event
        // handler.
        StateHasChanged();
    }

    private void Submit(TOut result)
    {
        _visible = false;
        tcs.TrySetResult(result);
        StateHasChanged();
    }

    public void Dispose()
    {
        // Disposing cancels a pending prompt so awaiters get a cancellation instead of waiting
        // forever.
        Cancel();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "Show", _visible);
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddComponentParameter(3, "ChildContent",
            (RenderFragment<Modal>)(_ => content => content.AddContent(4, ChildContent?.Invoke(_context!))));
        builder.CloseComponent();
    }
}
