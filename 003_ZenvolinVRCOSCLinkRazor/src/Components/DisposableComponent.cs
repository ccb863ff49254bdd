/*
 * Gives Blazor components a cancellation token tied to their lifetime. Derived components pass
 * CancellationToken to async work or attach callbacks through the Register overloads. Dispose and
 * DisposeAsync both cancel the shared source once and then drop it. After disposal the token falls
 * back to CancellationToken.None, so any later caller gets a token that never cancels.
 */
using Microsoft.AspNetCore.Components;

namespace Zenvolin.VRC.OSCLink.Razor.Components;

public abstract class DisposableComponent
    : ComponentBase
    , IAsyncDisposable
    , IDisposable
{
    /// <summary>
    /// Null marks the component as disposed; both dispose paths test it, so cancellation happens at
    /// most once.
    /// </summary>
    private CancellationTokenSource? _cts = new();
    protected CancellationToken CancellationToken
        => _cts?.Token ?? CancellationToken.None;

    public CancellationTokenRegistration Register(Action callback) =>
        this.CancellationToken.Register(callback);

    public CancellationTokenRegistration Register(Action callback, bool useSynchronizationContext) =>
        this.CancellationToken.Register(callback, useSynchronizationContext);

    public CancellationTokenRegistration Register(Action<object?> callback, object? state) =>
        this.CancellationToken.Register(callback, state);

    public CancellationTokenRegistration Register(Action<object?, CancellationToken> callback, object? state) =>
        this.CancellationToken.Register(callback, state);

    public CancellationTokenRegistration Register(Action<object?> callback, object? state, bool useSynchronizationContext) =>
        this.CancellationToken.Register(callback, state, useSynchronizationContext);

    /// <summary>
    /// Returns early when called with false or after an earlier dispose, so a second call does
    /// nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing || _cts == null)
            return;

        _cts.Cancel();
        _cts = null;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual async ValueTask DisposeAsyncCore()
    {
        if (_cts == null)
            return;

        // CancelAsync runs the registered callbacks without blocking the caller. Clearing the
        // field before Dispose(true) makes that call return at once instead of cancelling again.
        await _cts.CancelAsync();
        _cts = null;
        Dispose(true);
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore();
        GC.SuppressFinalize(this);
    }
}
