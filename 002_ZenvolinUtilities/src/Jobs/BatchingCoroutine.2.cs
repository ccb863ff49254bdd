/*
 * Collects pushed items into a shared list and hands them to one callback in batches. Push adds
 * items under SyncRoot. While IsActive is true the items wait there, and Reset flushes them as one
 * new batch. For example, pushing 1 while idle starts [1]. Pushing 2 and 3 during that run queues
 * them, and Reset then pushes [2, 3].
 */
namespace Zenvolin.Utilities.Jobs;

public class BatchingCoroutine<T> : CoroutineBase<IEnumerable<T>> {
    private readonly Func<IReadOnlyList<T>, CancellationToken, Task> _callback;
    private readonly List<T> _queued = [];

    public BatchingCoroutine(Action<IReadOnlyList<T>> callback) : this((s, _) => {
        callback(s);
        return Task.CompletedTask;
    }) { }

    public BatchingCoroutine(Func<IReadOnlyList<T>, CancellationToken, Task> callback) {
        _callback = callback;
        Timeout = TimeSpan.FromMilliseconds(250);
    }

    public int Count => _queued.Count;

    public void Push(T state) {
        ((CoroutineBase<IEnumerable<T>>)this).Push(state.Yield());
    }

    public override void Push(IEnumerable<T> state) {
        using (SyncRoot.EnterScope()) {
            _queued.AddRange(state);

            // An empty sequence adds nothing, so Count stays 0 and no empty batch is started.
            if (Count == 0 || IsActive)
                return;

            base.Push(_queued.ToArray());
            _queued.Clear();
        }
    }

    protected override Task Callback(IEnumerable<T> state, CancellationToken cancellationToken) {
        // The arrays pushed by this class already implement IReadOnlyList, so the ToList copy is
        // only made for other sequences.
        IReadOnlyList<T> list = state as IReadOnlyList<T>;
        list ??= state.ToList();
        return _callback(list, cancellationToken);
    }

    protected override void Reset(Task result) {
        using (SyncRoot.EnterScope()) {
            base.Reset(result);

            // Nothing is queued, all is well.
            if (Count == 0)
                return;

            // Push the queued back onto the stack.
            base.Push(_queued.ToArray());
            _queued.Clear();
        }
    }
}
