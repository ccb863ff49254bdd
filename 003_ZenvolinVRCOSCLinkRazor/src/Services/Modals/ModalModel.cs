/*
 * Describes a modal as arbitrary state plus content rendered against its context. Each shown modal
 * gets a context with a one-shot result task, which callers await and the modal completes.
 */
#nullable enable
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;

namespace Zenvolin.VRC.OSCLink.Razor.Services.Modals;

public record ModalModel
{
    public object? State { get; init; }

    public RenderFragment<ModalContext>? Content { get; init; }
}

public class ModalContext
{
    private readonly TaskCompletionSource<object?> promise;

    public ModalContext(ModalModel model)
    {
        promise = new TaskCompletionSource<object?>();
        Model = model;
    }

    public ModalModel Model { get; }
    public Task<object?> Task => promise.Task;

    /// <summary>
    /// The no-argument and None overloads both complete the task with DBNull.Value.
    /// </summary>
    public void Submit() => Submit(DBNull.Value);
    public void Submit(None _) => Submit((object?)DBNull.Value);
    /// <summary>
    /// TrySet means only the first Submit or Cancel takes effect, and later calls are ignored.
    /// </summary>
    public void Submit(object? result) => promise.TrySetResult(result);
    public void Cancel() => promise.TrySetCanceled();
}
