/*
 * Runs a callback for each pushed state without dropping any. While IsActive is true, Push stores
 * the state in a FIFO queue, and Reset dequeues the next one and pushes it to the base. The
 * parameterless subclass ignores the state.
 */
namespace Zenvolin.Utilities.Jobs;

public class QueuingCoroutine : QueuingCoroutine<DBNull> {
    public QueuingCoroutine(Action callback)
        : base(_ => {
            callback();
        }) { }

    public QueuingCoroutine(Func<CancellationToken, Task> callback)
        : base((_, c) => callback(c)) { }
}

/// <summary>
/// Runs the callback for every pushed state, one at a time and in the order pushed.
/// </summary>
public class QueuingCoroutine<TState> : CoroutineBase<TState>
{
    private readonly Func<TState, CancellationToken, Task> _callback;
    private readonly Queue<TState> _queued = [];

    public QueuingCoroutine(Action<TState> callback)
        : this((s, _) =>
        {
            callback(s);
            return Task.CompletedTask;
        })
    { }

    public QueuingCoroutine(Func<TState, CancellationToken, Task> callback)
    {
        _callback = callback;
    }

    public override void Push(TState state)
    {
        // Reset holds this same lock around its dequeue. A state enqueued here therefore cannot
        // land just after Reset found the queue empty.
        using (SyncRoot.EnterScope())
        {
            if (IsActive)
                _queued.Enqueue(state);
            else
                base.Push(state);
        }
    }

    protected override Task Callback(TState state, CancellationToken cancellationToken) => _callback(state, cancellationToken);

    protected override void Reset(Task result)
    {
        using (SyncRoot.EnterScope())
        {
            base.Reset(result);
            // Only one state is dequeued per Reset, and the rest wait for later Resets, so push
            // order is kept.
            if (_queued.TryDequeue(out var next))
                base.Push(next);
        }
    }
}
