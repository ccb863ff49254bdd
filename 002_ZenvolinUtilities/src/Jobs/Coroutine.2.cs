/*
 * Adapts plain delegates to CoroutineBase. The synchronous overloads wrap the action in a lambda
 * that returns a completed Task. The stateless Coroutine fixes the state type to DBNull, so
 * callers push with no argument.
 */
namespace Zenvolin.Utilities.Jobs;

public class Coroutine<TState> : CoroutineBase<TState> {
    private readonly Func<TState, CancellationToken, Task> _callback;

    public Coroutine(Action<TState> callback) {
        _callback = (s, _) => {
            callback(s);
            return Task.CompletedTask;
        };
    }

    public Coroutine(Func<TState, CancellationToken, Task> callback) {
        _callback = callback;
    }

    protected override Task Callback(TState state, CancellationToken cancellationToken) {
        return _callback(state, cancellationToken);
    }
}

public class Coroutine : Coroutine<DBNull> {
    public Coroutine(Action callback)
        : base(_ => {
            callback();
        }) { }

    public Coroutine(Func<CancellationToken, Task> callback)
        : base((_, c) => callback(c)) { }

    public void Push() => base.Push(DBNull.Value);
}
