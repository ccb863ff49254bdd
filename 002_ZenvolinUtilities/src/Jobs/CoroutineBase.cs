using System.Runtime.CompilerServices;

namespace Zenvolin.Utilities.Jobs;

/// <summary>
/// Runs <see cref="Callback"/> for pushed states, one run at a time. A state pushed while a run is
/// active waits for it to end; of several such states only the last one pushed runs.
/// Awaiting the coroutine waits until every state pushed so far has run.
/// </summary>
public abstract class CoroutineBase<TState> : IAsyncDisposable
{
    private readonly CancellationTokenSource _cts = new();
    private TaskCompletionSource? _idle;
    private bool _hasPending;
    private TState _pending = default!;
    private bool _disposed;

    /// <summary>
    /// Guards the coroutine's state; derived classes take it to keep their own state in step.
    /// </summary>
    protected Lock SyncRoot { get; } = new();

    /// <summary>
    /// The least time between the start of one run and the start of the next.
    /// </summary>
    public TimeSpan Timeout { get; set; }

    /// <summary>
    /// True from the start of a run until <see cref="Reset"/> has ended it.
    /// </summary>
    public bool IsActive { get; private set; }

    public virtual void Push(TState state)
    {
        using (SyncRoot.EnterScope())
        {
            if (IsActive)
            {
                _pending = state;
                _hasPending = true;
                return;
            }

            Start(state);
        }
    }

    protected abstract Task Callback(TState state, CancellationToken cancellationToken);

    /// <summary>
    /// Called with the finished run; ends it and starts the state pushed meanwhile, if any.
    /// </summary>
    protected virtual void Reset(Task result)
    {
        using (SyncRoot.EnterScope())
        {
            IsActive = false;
            if (!_hasPending)
                return;

            var state = _pending;
            _pending = default!;
            _hasPending = false;
            Start(state);
        }
    }

    private void Start(TState state)
    {
        IsActive = true;
        _idle ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        RunAsync(state).ContinueWith(OnRunCompleted, TaskScheduler.Default);
    }

    private async Task RunAsync(TState state)
    {
        var timeout = new TimeoutTask(Timeout);
        await Task.Yield();
        await Callback(state, _cts.Token);
        await timeout.WithCancellation(_cts.Token);
    }

    private void OnRunCompleted(Task result)
    {
        using (SyncRoot.EnterScope())
        {
            Reset(result);
            if (IsActive || _idle is not { } idle)
                return;

            _idle = null;
            if (result.Exception is { } exception)
                idle.TrySetException(exception.InnerExceptions);
            else if (result.IsCanceled)
                idle.TrySetCanceled();
            else
                idle.TrySetResult();
        }
    }

    public TaskAwaiter GetAwaiter()
    {
        using (SyncRoot.EnterScope())
            return (_idle?.Task ?? Task.CompletedTask).GetAwaiter();
    }

    public async ValueTask DisposeAsync()
    {
        if (Interlocked.Exchange(ref _disposed, true))
            return;
        await _cts.CancelAsync();
        try
        {
            await this;
        }
        catch (OperationCanceledException)
        {
        }
        _cts.Dispose();
        GC.SuppressFinalize(this);
    }
}
