using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Zenvolin.Utilities;

/// <summary>
/// Represents a task that will wait for a elapsed amount of time unless reset.
/// </summary>
public struct TimeoutTask(TimeSpan timeout)
{
    /// <summary>
    /// Each copy of this struct keeps its own start time. Reset on a copy leaves the original
    /// untouched. ConfigureAwait and WithCancellation copy the struct when called, so a later Reset
    /// is not seen by that awaitable.
    /// </summary>
    private DateTime _created = DateTime.UtcNow;
    /// <summary>
    /// Gets or sets the timeout duration.
    /// </summary>
    public TimeSpan Timeout { get; set; } = timeout;

    /// <summary>
    /// Gets how much time remains until the timeout.
    /// </summary>
    public TimeSpan Remaining => new(Math.Max((Timeout - (DateTime.UtcNow - _created)).Ticks, 0));

    /// <summary>
    /// Resets the remaining time to the configured timeout.
    /// </summary>
    public void Reset() => _created = DateTime.UtcNow;

    /// <summary>
    /// Each await starts a fresh delay from Remaining at that moment, so a Reset during a pending
    /// await does not extend it. Remaining is clamped at zero because Task.Delay rejects negative
    /// spans: a 5s Timeout after 7s gives 0 and completes at once.
    /// </summary>
    public TaskAwaiter GetAwaiter() => Task.Delay(Remaining).GetAwaiter();

    /// <summary>
    /// Configures an awaiter for this <see cref="TimeoutTask"/>.
    /// </summary>
    /// <param name="continueOnCapturedContext">
    /// <see langword="true" /> to attempt to marshal the continuation back to the original context captured; otherwise, <see langword="false" />.
    /// </param>
    /// <returns>An object used to await this task.</returns>
    /// <remarks>Use this method to avoid allocations.</remarks>
    public ConfiguredCancelableTimeoutTask ConfigureAwait(bool continueOnCapturedContext) => new(
        this, continueOnCapturedContext, default(CancellationToken));

    /// <summary>
    /// Configures an awaiter that observes a <see cref="CancellationToken"/>.
    /// </summary>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>An object used to await this task.</returns>
    /// <exception cref="System.ObjectDisposedException">This method was invoked during execution of <see cref="M:System.Threading.CancellationTokenSource.Dispose" />.</exception>
    /// <remarks>Use this method to avoid allocations.</remarks>
    /// <exception cref="ObjectDisposedException">The <see cref="CancellationToken"/>'s <see cref="CancellationToken.WaitHandle"/> was disposed.</exception>
    public ConfiguredCancelableTimeoutTask WithCancellation(CancellationToken cancellationToken) => new(
        this, true, cancellationToken);
}

/// <summary>
/// Provides an awaitable that provides continuation options
/// </summary>
public readonly struct ConfiguredCancelableTimeoutTask
{
    private readonly TimeoutTask _timeout;
    /// <summary>
    /// Cancelling this token ends the await with TaskCanceledException. The default token never
    /// cancels.
    /// </summary>
    private readonly CancellationToken _cancellationToken;
    /// <summary>
    /// WithCancellation on TimeoutTask sets this to true, so continuations return to the captured
    /// context unless ConfigureAwait(false) is chained.
    /// </summary>
    private readonly bool _continueOnCapturedContext;

    internal ConfiguredCancelableTimeoutTask(TimeoutTask timeout, bool continueOnCapturedContext, CancellationToken cancellationToken)
    {
        _timeout = timeout;
        _continueOnCapturedContext = continueOnCapturedContext;
        _cancellationToken = cancellationToken;
    }

    /// <summary>
    /// Configures an awaiter for this <see cref="TimeoutTask"/>.
    /// </summary>
    /// <param name="continueOnCapturedContext">
    /// <see langword="true" /> to attempt to marshal the continuation back to the original context captured; otherwise, <see langword="false" />.
    /// </param>
    /// <returns>An object that should be used in an await.</returns>
    public ConfiguredCancelableTimeoutTask ConfigureAwait(bool continueOnCapturedContext) => new(
        _timeout, continueOnCapturedContext, _cancellationToken);

    /// <summary>
    /// Configures an awaiter that observes a <see cref="CancellationToken" />.
    /// </summary>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>An object used to await this task.</returns>
    public ConfiguredCancelableTimeoutTask WithCancellation(CancellationToken cancellationToken) => new(
        _timeout, _continueOnCapturedContext, cancellationToken);

    /// <summary>
    /// Gets an awaiter for this <see cref="TimeoutTask"/>.
    /// </summary>
    /// <returns>An object that should be used to await this object.</returns>
    public ConfiguredTaskAwaitable.ConfiguredTaskAwaiter GetAwaiter() => Task
        .Delay(_timeout.Remaining, _cancellationToken)
        .ConfigureAwait(_continueOnCapturedContext)
        .GetAwaiter();
}
