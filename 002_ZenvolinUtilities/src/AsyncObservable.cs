using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenvolin.Utilities;

/// <summary>
/// A implementation of <see cref="INotifyValueChanged{T}"/> that uses tasks to notify of value changed events.
/// </summary>
public class AsyncObservable<T> : INotifyValueChanged<T>, IDisposable
{
    private TaskCompletionSource<T>? _tcs;
    private TaskCompletionSource<T> Tcs
    {
        get
        {
            ObjectDisposedException.ThrowIf(_tcs == null, this);
            return _tcs!;
        }
    }

    /// <summary>
    /// Set and Clear call Get while already holding this lock, which works because Lock lets the
    /// owning thread enter again.
    /// </summary>
    private readonly Lock _syncRoot = new();

    /// <summary>
    /// Initializes an new instance of <see cref="AsyncObservable{T}"/> with no value.
    /// </summary>
    public AsyncObservable()
    {
        _tcs = new TaskCompletionSource<T>();
    }

    /// <summary>
    /// Initializes an new instance or <see cref="AsyncObservable{T}"/> with the specified value.
    /// </summary>
    /// <param name="value">The value the instance is initialized with.</param>
    /// <remarks>This constructor does not invoke any event handlers.</remarks>
    public AsyncObservable(T value) : this()
    {
        // Sets the value directly, so no Changed event is raised here.
        _tcs!.SetResult(value);
    }

    /// <summary>
    /// Returns a value representing if the instance has a value yet or not.
    /// </summary>
    public bool IsCompleted => _tcs?.Task.IsCompleted ?? false;

    /// <summary>
    /// Gets or sets the <see cref="AsyncObservable{T}"/>'s value. Returns once the value has been retrieved or set.
    /// </summary>
    public T? Value
    {
        get => Get();
        set => Set(value!);
    }

    /// <summary>
    /// Returns a task that completes when a value is set.
    /// </summary>
    /// <returns>A task that completes once the object has a value.</returns>
    public Task<T> GetAsync() => Tcs.Task;

    private T? Get()
    {
        using var syncRoot = _syncRoot.EnterScope();
        // With no value yet, or after Clear, this returns default instead of throwing.
        return Tcs.Task.IsCompletedSuccessfully ? Tcs.Task.Result : default;
    }

    private void Set(T value)
    {
        using var syncRoot = _syncRoot.EnterScope();

        var oldValue = Get();
        var wasCompleted = IsCompleted;

        SetValueWithoutNotify(value);
        // Handlers run while the lock is still held.
        Notify(wasCompleted, oldValue!, value);
    }

    /// <summary>
    /// Clears the <see cref="AsyncObservable{T}"/>'s value.
    /// </summary>
    public void Clear()
    {
        using var syncRoot = _syncRoot.EnterScope();

        var oldValue = Get();
        var wasCompleted = IsCompleted;

        // Cancels awaiters still waiting for a value, then starts an unset source so later
        // GetAsync calls wait for the next Set.
        Tcs.TrySetCanceled();
        _tcs = new TaskCompletionSource<T>();

        Notify(wasCompleted, oldValue!, default);
    }

    private void Notify(bool wasCompleted, T? old, T? value)
    {
        // Setting an equal value again raises nothing, but the first value always raises: Set(0)
        // on an empty AsyncObservable<int> raises with old 0 and new 0.
        if (wasCompleted && EqualityComparer<T?>.Default.Equals(old, value))
            return;

        Changed?.Invoke(this, new ValueChangedEventArgs<T?>(old, value));
    }

    /// <summary>
    /// Occurs when the value is changed with a value representing the new value.
    /// </summary>
    public event EventHandler<ValueChangedEventArgs<T?>>? Changed;

    /// <summary>
    /// Adds an delegate to the Changed event and invokes the delegate once.
    /// </summary>
    /// <param name="handler">The handler.</param>
    public void SubscribeAndInvoke(EventHandler<ValueChangedEventArgs<T?>>? handler)
    {
        using var syncRoot = _syncRoot.EnterScope();

        // Only an existing value is replayed, reported as a change from default.
        if (Tcs.Task.IsCompletedSuccessfully)
            handler!.Invoke(this, new ValueChangedEventArgs<T?>(default, Get()));
        Changed += handler;
    }

    /// <summary>
    /// Sets the value <see cref="AsyncObservable{T}"/>'s value without invoking the <see cref="Changed"/> event.
    /// </summary>
    protected void SetValueWithoutNotify(T value)
    {
        // A task completes only once, so each later value gets a new completed source. Tasks
        // handed out earlier by GetAsync keep the older value.
        if (Tcs.TrySetResult(value))
            return;

        _tcs = new TaskCompletionSource<T>();
        _tcs.SetResult(value);
    }

    public void Dispose()
    {
        // A source that already holds a value stays completed.
        _tcs?.TrySetCanceled();
        GC.SuppressFinalize(this);
    }
}
