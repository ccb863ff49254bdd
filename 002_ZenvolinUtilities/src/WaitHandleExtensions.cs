using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zenvolin.Utilities
{
#pragma warning disable CS0419 // Ambiguous reference in cref attribute

    /// <summary>
    /// Extension methods for <see cref="WaitHandle"/>.
    /// </summary>
    public static class WaitHandleExtensions
    {
        /// <summary>
        /// Waits indefinitely for the wait handle to become signalled and completes the returned <see cref="Task"/>.
        /// </summary>
        /// <param name="handle">The underlying <see cref="WaitHandle"/> to await.</param>
        /// <returns>A <see cref="Task"/> that can be awaited. The <see cref="Task"/> cannot be cancelled.</returns>
        public static Task AsTask(this WaitHandle handle)
            => handle.AsTask(Timeout.InfiniteTimeSpan);

        /// <summary>
        /// Waits for the wait handle to become signalled within the specified <paramref name="timeout"/> and completes the returned <see cref="Task"/>.
        /// If the <paramref name="timeout"/> is reached, the returned <see cref="Task"/> is cancelled.
        /// </summary>
        /// <param name="handle">The underlying <see cref="WaitHandle"/> to await.</param>
        /// <param name="timeout">The <see cref="TimeSpan"/> to wait before cancelling the <see cref="Task"/>. <see cref="Timeout.InfiniteTimeSpan"/> to wait indefinitely.</param>
        /// <returns>A cancelled <see cref="Task"/> if <paramref name="timeout"/> was reached, else a <see cref="Task"/> that can be awaited.</returns>
        public static Task AsTask(this WaitHandle handle, TimeSpan timeout)
        {
            // Created without RunContinuationsAsynchronously, so awaiting code may resume on the
            // thread-pool thread that ran the callback.
            var tcs = new TaskCompletionSource<object?>();
            // executeOnlyOnce is true, so the callback runs once, either on signal or on timeout.
            // Timeout.InfiniteTimeSpan means it never times out.
            var rwh = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) =>
            {
                var tcs = (TaskCompletionSource<object?>)state!;
                if (timedOut)
                    tcs.TrySetCanceled();
                else
                    tcs.TrySetResult(null);

            }, tcs, timeout, true);

            // Ensure we cleanup after ourselves
            tcs.Task.ContinueWith(
                (_, state) => ((RegisteredWaitHandle)state!).Unregister(null),
                rwh, TaskScheduler.Default);

            // The task completes with a null result on signal and is cancelled on timeout, so
            // awaiting it then throws TaskCanceledException. The continuation above unregisters in
            // both cases.
            return tcs.Task;
        }
    }
}
