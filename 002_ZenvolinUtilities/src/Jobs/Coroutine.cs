namespace Zenvolin.Utilities.Jobs;

/// <summary>
/// <para>A Coroutine ensures that a task is not running in parallel with another task.</para>
/// Pushing state to a <see cref="Coroutine{TState}"/> will queue the last state received,
/// invoking the <see cref="CoroutineBase{TState}.Callback"/> once all pending work has completed,
/// unless the new state can be completely discarded due to the previously invoked
/// <see cref="CoroutineBase{TState}.Callback"/> overwriting any changes made by the new state.
/// </summary>
public class Coroutine<TState> : CoroutineBase<TState>
{
    private readonly Func<TState, CancellationToken, Task> _callback;

    /// <summary>
    /// The action runs synchronously and never sees the cancellation token.
    /// </summary>
    public Coroutine(Action<TState> callback)
    {
        _callback = (s, c) =>
        {
            callback(s);
            return Task.CompletedTask;
        };
    }

    /// <summary>
    /// The callback receives the token given to Callback, so it can stop early when cancelled.
    /// </summary>
    public Coroutine(Func<TState, CancellationToken, Task> callback)
    {
        _callback = callback;
    }

    /// <inheritdoc />
    protected override Task Callback(TState state, CancellationToken cancellationToken) => _callback(state, cancellationToken);
}

/// <summary>
/// Stateless version of <see cref="Coroutine{TState}"/>.
/// Still invokes the Callback once, regardless of how many pushes are issued while active.
/// </summary>
public class Coroutine : Coroutine<DBNull>
{
    /// <summary>
    /// DBNull is a placeholder state, so every push carries the same value and pushes made while
    /// active collapse into one run.
    /// </summary>
    public Coroutine(Action callback)
        : base(_ => callback()) { }

    public Coroutine(Func<CancellationToken, Task> callback)
        : base((_, c) => callback(c)) { }

    /// <summary>
    /// Pushes an empty state.<br/>
    /// When the state isn't used - e.g. in a coroutine that doesn't need state - use this instead.
    /// </summary>
    public void Push() => Push(DBNull.Value);
}
