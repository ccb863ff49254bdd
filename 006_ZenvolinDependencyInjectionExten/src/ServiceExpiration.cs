using System;
using System.Threading.Tasks;

namespace Zenvolin.DependencyInjection.Extensions
{
    /// <summary>
    /// Exposes things disposed after a date or time period.
    /// </summary>
    /// <typeparam name="T">Service being disposed after a <see cref="TimeSpan"/>. Must implement <see cref="IDisposable"/></typeparam>
    public sealed class ServiceExpiration<T> : IDisposable where T : IDisposable
    {
        private readonly T _service;

        /// <summary>
        /// Checks if service has been disposed.
        /// </summary>
        public bool IsAlive { get; private set; } = true;

        private readonly TimeSpan _lifespan;
        private DateTime _expiration;
        private readonly CancellationTokenSource _cts = new();
        /// <summary>
        /// This is measured against local wall-clock time, so a clock change moves the expiry.
        /// </summary>
        private TimeSpan Remaining => _expiration - DateTime.Now;

        /// <summary>
        /// Gets service of type <typeparamref name="T"/> and reschedules <see cref="Dispose"/>.
        /// </summary>
        public T Service
        {
            get
            {
                // Every read of Service pushes the expiry a full lifespan forward from now, giving
                // sliding expiration.
                Reschedule(); return _service;
            }
        }

        /// <summary>
        /// Initializes an instance of <see cref="ServiceExpiration{T}"/> with an objected <paramref name="service"/> that expires after <paramref name="expiration"/>.
        /// </summary>
        /// <param name="service">Service of type <typeparamref name="T"/></param>
        /// <param name="expiration">Expiration duration</param>
        public ServiceExpiration(T service, TimeSpan expiration)
        {
            _service = service;
            _lifespan = expiration;
            Reschedule();
            CleanupTask();
        }

        /// <summary>
        /// Initializes an instance of <see cref="ServiceExpiration{T}"/> with an objected <paramref name="service"/> that expires at
        /// a given <paramref name="expiration"/>.
        /// </summary>
        /// <param name="service">Service of type <typeparamref name="T"/></param>
        /// <param name="expiration">Expiration time</param>
        public ServiceExpiration(T service, DateTime expiration)
        {
            _service = service;
            // The lifespan is fixed here, so a later reschedule from Service slides by this same
            // span; an expiration in the past gives a negative span and disposal right away.
            _lifespan = expiration - DateTime.Now;
            Reschedule();
            CleanupTask();
        }

        private async void CleanupTask()
        {
            try
            {
                // The loop runs again after each delay because Service may have moved the expiry
                // while it was waiting.
                while (Remaining.Ticks > 0)
                {
                    // Remaining is read again here, so it may have run out since the check, and a
                    // long lifespan is waited for in steps Task.Delay accepts.
                    await Task.Delay(TimeSpan.FromTicks(Math.Clamp(Remaining.Ticks, 0, TimeSpan.TicksPerMillisecond * int.MaxValue)), _cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation means Dispose has already run, so returning here avoids disposing
                // the service twice.
                return;
            }

            Dispose();
        }

        private void Reschedule()
        {
            _expiration = DateTime.Now + _lifespan;
        }

        /// <summary>
        /// Disposes service of type <typeparamref name="T"/>
        /// </summary>
        public void Dispose()
        {
            // IsAlive turns false before the service is disposed so readers stop using it first.
            this.IsAlive = false;
            _cts.Cancel();
            _service.Dispose();
        }
    }
}
