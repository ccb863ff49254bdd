namespace Zenvolin.Utilities;

public static class DelegateExtensions
{
    /// <summary>
    /// Returns an action that calls <paramref name="action"/> once no call has come for
    /// <paramref name="milliseconds"/>, with the last argument given.
    /// </summary>
    public static Action<T> Debounce<T>(this Action<T> action, int milliseconds)
    {
        CancellationTokenSource? last = null;
        return arg =>
        {
            var cts = new CancellationTokenSource();
            Interlocked.Exchange(ref last, cts)?.Cancel();
            Task.Delay(milliseconds, cts.Token).ContinueWith(t =>
            {
                if (!t.IsCanceled)
                    action(arg);
            }, TaskScheduler.Default);
        };
    }
}
