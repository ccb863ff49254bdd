namespace Zenvolin.Utilities;

/// <summary>
/// The public side of an event: handlers subscribe, and dispose the subscription to leave.
/// </summary>
public class Event<TDelegate> where TDelegate : Delegate
{
    internal TDelegate? Handlers;

    public IDisposable Subscribe(TDelegate handler)
    {
        Handlers = (TDelegate?)Delegate.Combine(Handlers, handler);
        return new Subscription(() => Handlers = (TDelegate?)Delegate.Remove(Handlers, handler));
    }

    private sealed class Subscription(Action unsubscribe) : IDisposable
    {
        private Action? _unsubscribe = unsubscribe;

        public void Dispose() => Interlocked.Exchange(ref _unsubscribe, null)?.Invoke();
    }
}

/// <summary>
/// The owner's side of an event: it hands out <see cref="Event"/> and invokes <see cref="Value"/>.
/// </summary>
public class PrivateEvent<TDelegate> where TDelegate : Delegate
{
    public Event<TDelegate> Event { get; } = new();

    /// <summary>
    /// The combined handlers, null when there are none.
    /// </summary>
    public TDelegate? Value => Event.Handlers;
}
