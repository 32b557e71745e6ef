/*
 * Rate-limits a stream of values for each subscriber by passing them through a private Throttle.
 * Throttle records the timestamp of the last value it showed. A value that arrives within the
 * interval is held as pending, and a one-shot timer is armed for the time that remains. The timer
 * callback shows the pending value. All state is read and changed under one lock. Completion
 * flushes any pending value first, an error discards it, and Dispose stops the timer and
 * unsubscribes from the source.
 */
namespace Mimebex.XllExpress.Aspects.Registration;

/// <summary>
/// Forwards values from a source observable, showing at most one value per interval.
/// A value arriving too soon is held back and shown when the interval has elapsed;
/// only the latest held value is kept.
/// </summary>
public sealed class ThrottledObservable : IObservable<object>
{
    private readonly IObservable<object> _source;
    private readonly TimeSpan _interval;
    private readonly TimeProvider _time;

    public ThrottledObservable(IObservable<object> source, TimeSpan interval, TimeProvider time = null)
    {
        _source = source ?? throw new ArgumentNullException(nameof(source));
        _interval = interval;
        // A TimeProvider other than the system clock can be passed in, and both timestamps and the
        // timer come from it.
        _time = time ?? TimeProvider.System;
    }

    public IDisposable Subscribe(IObserver<object> observer)
    {
        ArgumentNullException.ThrowIfNull(observer);

        var throttle = new Throttle(observer, _interval, _time);
        // Upstream is assigned only after Subscribe returns, and the returned Throttle acts as the
        // subscription handle.
        throttle.Upstream = _source.Subscribe(throttle);
        return throttle;
    }

    private sealed class Throttle : IObserver<object>, IDisposable
    {
        private readonly IObserver<object> _downstream;
        private readonly TimeSpan _interval;
        private readonly TimeProvider _time;
        private readonly ITimer _timer;
        /// <summary>
        /// Stays null until the first value is shown, so the first value always gets
        /// TimeSpan.MaxValue as its elapsed time and is shown at once.
        /// </summary>
        private long? _shownAt;
        private bool _hasPending;
        private object _pending;
        private bool _done;
        private readonly Lock _gate = new();

        public Throttle(IObserver<object> downstream, TimeSpan interval, TimeProvider time)
        {
            _downstream = downstream;
            _interval = interval;
            _time = time;
            // The timer starts disarmed: an infinite due time and no period, so it fires only
            // after Change arms it.
            _timer = time.CreateTimer(_ => ShowPending(), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        public IDisposable Upstream { get; set; }

        public void OnNext(object value)
        {
            using (_gate.EnterScope())
            {
                if (_done)
                    return;

                var elapsed = _shownAt is long shownAt
                    ? _time.GetElapsedTime(shownAt)
                    : TimeSpan.MaxValue;

                // With a 1 s interval and the last value shown 300 ms ago, the value is held and
                // the timer is set for 700 ms.
                if (elapsed >= _interval)
                {
                    Show(value);
                    return;
                }

                // A newer early value overwrites the older pending one, so only the latest
                // survives.
                _pending = value;
                _hasPending = true;
                _timer.Change(_interval - elapsed, Timeout.InfiniteTimeSpan);
            }
        }

        public void OnCompleted()
        {
            using (_gate.EnterScope())
            {
                if (_done)
                    return;

                _done = true;
                if (_hasPending)
                {
                    Show(_pending);
                }
                _downstream.OnCompleted();
            }
            // The timer is disposed after the lock is released.
            _timer.Dispose();
        }

        public void OnError(Exception error)
        {
            using (_gate.EnterScope())
            {
                if (_done)
                    return;

                _done = true;
                _hasPending = false;
                _pending = null;
                _downstream.OnError(error);
            }
            _timer.Dispose();
        }

        public void Dispose()
        {
            using (_gate.EnterScope())
            {
                _done = true;
                _hasPending = false;
                _pending = null;
            }
            _timer.Dispose();
            // The null check allows for Upstream not yet having been assigned.
            Upstream?.Dispose();
        }

        private void ShowPending()
        {
            using (_gate.EnterScope())
            {
                // The timer can fire after the pending value was already shown or after the stream
                // ended, and then it does nothing.
                if (_done || !_hasPending)
                    return;

                Show(_pending);
            }
        }

        /// <summary>
        /// Callers must already hold _gate, because this clears shared state and stamps the time
        /// before forwarding.
        /// </summary>
        private void Show(object value)
        {
            _hasPending = false;
            _pending = null;
            _shownAt = _time.GetTimestamp();
            _downstream.OnNext(value);
        }
    }
}
