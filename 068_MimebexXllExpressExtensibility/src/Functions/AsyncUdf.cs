using System.Runtime.CompilerServices;

using ExcelDna.Integration;

namespace Mimebex.XllExpress.Extensibility.Functions
{
    /// <summary>
    /// Support helpers for asynchronous user-defined functions built on Excel-DNA
    /// observables.
    /// </summary>
    /// <remarks>
    /// Return the observable from <see cref="Run"/> out of a user-declared
    /// asynchronous function; Excel subscribes and receives the values produced.
    /// </remarks>
    public static class AsyncUdf
    {
        /// <summary>
        /// Thread-static holding the fully-qualified name of the calling
        /// cell (for example <c>Sheet1!$A$1</c>) for the asynchronous user
        /// function running on the current thread.
        /// </summary>
        [ThreadStatic]
        private static string? _callingCell;

        /// <summary>
        /// Gets the fully-qualified name of the calling cell for the currently executing
        /// asynchronous user function, or <c>null</c> when none has been set on this thread.
        /// </summary>
        public static string? CallingCell
        {
            // Each thread sees only its own value, so a value set before an await is not visible
            // if the continuation resumes on another thread.
            get => _callingCell;
            set => _callingCell = value;
        }

        /// <summary>
        /// Wraps a value produced by an asynchronous user-defined function so that it is
        /// returned without being kept.
        /// </summary>
        /// <param name="value">The value to present to the calling cell.</param>
        /// <returns>
        /// A <see cref="NotKeptResult"/> wrapping <paramref name="value"/>.
        /// </returns>
        public static object? NotKept(object? value) => new NotKeptResult(value);

        /// <summary>
        /// Creates an <see cref="IObservable{T}"/>&lt;<see cref="object"/>&gt; that emits the
        /// outcome of an asynchronous task to Excel-DNA's asynchronous function framework.
        /// </summary>
        /// <param name="work">
        /// A factory that starts the asynchronous work. It is invoked once per subscription.
        /// </param>
        /// <returns>
        /// An observable that reports progress through <see cref="IObserver{T}.OnNext"/>, publishes
        /// the final result through <see cref="IObserver{T}.OnNext"/> + <see cref="IObserver{T}.OnCompleted"/>
        /// and every failure through <see cref="IObserver{T}.OnError"/>.
        /// </returns>
        public static IObservable<object> Run(
            Func<IProgress<object>, CancellationToken, Task<object>> work)
        {
            // A null factory fails here, when the observable is created, not later when Excel
            // subscribes.
            ArgumentNullException.ThrowIfNull(work, nameof(work));
            return new TaskObservable(work);
        }

        /// <summary>
        /// Sentinel wrapper identifying a value that should be given
        /// to the calling cell without being kept. Produced by <see cref="NotKept"/>.
        /// </summary>
        public sealed class NotKeptResult
        {
            /// <summary>
            /// Initializes a new instance of <see cref="NotKeptResult"/>.
            /// </summary>
            /// <param name="value">The value to present to the calling cell.</param>
            public NotKeptResult(object? value) => Value = value;

            /// <summary>
            /// Gets the value that will be delivered to the calling cell.
            /// </summary>
            public object? Value { get; }
        }

        private sealed class TaskObservable : IObservable<object>
        {
            private readonly Func<IProgress<object>, CancellationToken, Task<object>> _work;

            public TaskObservable(Func<IProgress<object>, CancellationToken, Task<object>> work)
            {
                _work = work;
            }

            public IDisposable Subscribe(IObserver<object> observer)
            {
                ArgumentNullException.ThrowIfNull(observer, nameof(observer));

                // Each subscription gets its own cancellation source and calls the factory again,
                // so two subscribers start two separate runs.
                var subscription = new Subscription(observer);
                subscription.Start(_work);
                return subscription;
            }
        }

        private sealed class Subscription : IDisposable, IProgress<object>
        {
            private readonly IObserver<object> _observer;
            private readonly CancellationTokenSource _cancel;
            private readonly Lock _gate;
            private bool _stopped;

            public Subscription(IObserver<object> observer)
            {
                _observer = observer;
                _cancel = new CancellationTokenSource();
                _gate = new Lock();
            }

            public void Start(Func<IProgress<object>, CancellationToken, Task<object>> work)
            {
                var token = _cancel.Token;
                // The work runs on the thread pool, so Subscribe returns before it finishes. Every
                // exception is caught inside the lambda, so the discarded task never faults
                // unobserved.
                _ = Task.Run(async () =>
                {
                    object? result;
                    try
                    {
                        // This subscription is passed as the progress sink, so reports reach the
                        // observer through Report and stop once the subscription is finished or
                        // disposed.
                        result = await work(this, token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) when (token.IsCancellationRequested)
                    {
                        // Disposed: the result is no longer needed; suppress
                        // both OnError and OnCompleted.
                        return;
                    }
                    catch (Exception ex)
                    {
                        Finish(o => o.OnError(ex));
                        return;
                    }

                    // Both calls happen inside one Finish under the gate, so a concurrent Report
                    // cannot slip an OnNext between the result and OnCompleted.
                    Finish(o =>
                    {
                        o.OnNext(result!);
                        o.OnCompleted();
                    });
                });
            }

            public void Report(object value)
            {
                // The gate orders progress against Finish and Dispose, so no OnNext is delivered
                // after a terminal notification or after disposal.
                using var scope = _gate.EnterScope();
                if (_stopped)
                {
                    return;
                }
                _observer.OnNext(value);
            }

            private void Finish(Action<IObserver<object>> notify)
            {
                using var scope = _gate.EnterScope();
                if (_stopped)
                {
                    return;
                }
                // The flag is set before notifying, so at most one of OnError or OnNext plus
                // OnCompleted is ever delivered.
                _stopped = true;
                notify(_observer);
            }

            public void Dispose()
            {
                // The flag is set before cancelling, so a result or error that arrives while
                // cancelling is dropped rather than sent to an observer that has unsubscribed.
                using (_gate.EnterScope())
                {
                    _stopped = true;
                }
                _cancel.Cancel();
            }
        }
    }
}
