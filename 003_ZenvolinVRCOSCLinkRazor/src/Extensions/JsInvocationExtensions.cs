/*
 * NextFrame calls the browser-side "nextFrame" function and hands it a .NET callback. The task
 * finishes when script invokes DotnetCallback.Invoke, which completes the TaskCompletionSource.
 * The object reference is disposed after the wait, and cancellation stops either await.
 */
using Microsoft.JSInterop;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

public static class JsRuntimeExtensions
{
    public static async Task NextFrame(
        this IJSRuntime js,
        CancellationToken ct = default)
    {
        TaskCompletionSource tcs = new();
        using var callback = DotNetObjectReference.Create(
            new DotnetCallback(tcs.SetResult));
        await js.InvokeVoidAsync("nextFrame", ct, callback);
        await tcs.Task.WaitAsync(ct);
    }
}

public class DotnetCallback
{
    private Func<Task> func;

    public DotnetCallback(Func<Task> func)
    {
        this.func = func;
    }

    /// <summary>
    /// Adapts a synchronous action to the Task-returning form that Invoke exposes.
    /// </summary>
    public DotnetCallback(Action action) : this(() =>
    {
        action();
        return Task.CompletedTask;
    }) { }

    [JSInvokable]
    public Task Invoke() => func();
}
