/*
 * Collects items pushed from any thread and hands them to the callback one batch at a time. Push
 * queues items under SyncRoot and, when no run is active, forwards a copied array of the whole
 * queue to the base coroutine. Items that arrive during a run stay queued until Reset, which
 * forwards them as the next batch. Both paths copy and then clear under the same lock, so each
 * queued item is forwarded once.
 */
namespace Zenvolin.Utilities.Jobs;

public class BatchingCoroutine<T> : CoroutineBase<IEnumerable<T>>
{
    private readonly Func<IReadOnlyList<T>, CancellationToken, Task> _callback;

    public BatchingCoroutine(Action<IReadOnlyList<T>> callback)
        : this((s, _) =>
        {
            callback(s);
            return Task.CompletedTask;
        })
    { }
    
    public BatchingCoroutine(Func<IReadOnlyList<T>, CancellationToken, Task> callback)
    {
        _callback = callback;
        
        Timeout = TimeSpan.FromMilliseconds(250);
    }

    private readonly List<T> _queued = [];
    
    public int Count => _queued.Count;

    public void Push(T state) => Push(state.Yield());

    /// <inheritdoc />
    public override void Push(IEnumerable<T> state)
    {
        lock (SyncRoot)
        {
            _queued.AddRange(state);
            if (Count == 0 || IsActive)
                return;
            
            base.Push([.. _queued]);
            _queued.Clear();
        }
    }

    protected override Task Callback(IEnumerable<T> state, CancellationToken cancellationToken)
    {
        // Batches forwarded by this class are arrays, which already implement IReadOnlyList, so
        // ToList only copies other enumerables.
        var list = state as IReadOnlyList<T> ?? state.ToList();
        return _callback(list, cancellationToken);
    }

    protected override void Reset(Task result)
    {
        lock (SyncRoot)
        {
            base.Reset(result);
            
            if (Count == 0)
                return;
            
                    
            // Take the current queue and copy it into state
            base.Push([.. _queued]);
            _queued.Clear();
        }
    }
}
