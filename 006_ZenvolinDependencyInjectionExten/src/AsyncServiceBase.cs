namespace Zenvolin.DependencyInjection.Extensions
{
    /// <summary>
    /// Base class for a service that runs an indefinite task in the background.
    /// </summary>
    public abstract class AsyncServiceBase : IAsyncDisposable, IDisposable
    {
        private CancellationTokenSource? _cts = new();

        /// <summary>
        /// The cancellation token.
        /// This is canceled when the class is disposed.
        /// </summary>
        protected CancellationToken CancellationToken => _cts?.Token ?? new CancellationToken(true);

        /// <inheritdoc />
        protected virtual void Dispose(bool disposing)
        {
            // A finalizer call passes false and does nothing, and a second Dispose finds the
            // source already null, so cancellation happens at most once.
            if (!disposing || _cts is null)
                return;

            _cts.Cancel();
            // Clearing the source makes CancellationToken fall back to a cancelled token
            // afterwards, so code reading it after disposal still sees the cancellation.
            _cts = null;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        protected virtual async ValueTask DisposeAsyncCore()
        {
            if (_cts is null)
                return;

            // The asynchronous path skips the disposing check, since it only ever runs from
            // DisposeAsync.
            await _cts.CancelAsync();
            _cts = null;
        }

        /// <inheritdoc />
        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore();
            GC.SuppressFinalize(this);
        }
    }
}
