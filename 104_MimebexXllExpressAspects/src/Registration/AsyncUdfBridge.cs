using System;
using System.Collections.Generic;
using System.Threading;
using ExcelDna.Integration;
using Mimebex.XllExpress.Extensibility.Functions;
using UdfAsync = Mimebex.XllExpress.Extensibility.Functions.AsyncUdf;

namespace Mimebex.XllExpress.Aspects.Registration;

/// <summary>
/// Runs an async function body as an ExcelDNA observable, with progress throttling.
/// </summary>
/// <remarks>
/// <para>
/// The bridge returns the value that ExcelDNA itself returns from <c>ExcelAsyncUtil.Observe</c>,
/// so ExcelDNA keeps the subscription alive at the callsite.
/// </para>
/// <para>
/// A computation is identified by its function name and arguments (see <see cref="AsyncCallKey"/>),
/// so cells making the same call share it. A finished answer is kept and handed to later calls with
/// the same key without running the body again.
/// </para>
/// </remarks>
public static class AsyncUdfBridge
{
    /// <summary>
    /// One lock guards all five dictionaries below, and each is read and written only while it is
    /// held.
    /// </summary>
    private static readonly Lock CompletedGate = new();
    private static readonly Dictionary<AsyncCallKey, object?> Completed = [];
    /// <summary>
    /// A key is enqueued only on its first keep, so eviction goes by first insertion, not by last
    /// use.
    /// </summary>
    private static readonly Queue<AsyncCallKey> CompletedOrder = new();

    // The generation of each callsite, bumped when a computation finishes without keeping its answer.
    // Keying the counter on AsyncCallKey gives every callsite its own.
    private static readonly Dictionary<AsyncCallKey, int> Generations = [];

    /// <summary>The callers still attached to a live computation, by key.</summary>
    private static readonly Dictionary<AsyncCallKey, HashSet<string>> Attached = [];

    // The callers of a computation that finished without keeping its answer. The next entry from each
    // of them is served from the previous generation once, rather than starting a new one.
    private static readonly Dictionary<AsyncCallKey, HashSet<string>> Renewing = [];

    /// <summary>
    /// Gets or sets the interval at which progress values are passed on to Excel. Default: 250 ms.
    /// </summary>
    public static TimeSpan ProgressInterval { get; set; } = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Gets or sets how many finished results stay available to later calls. Default: 64.
    /// </summary>
    /// <remarks>
    /// When the cap is exceeded the oldest results are dropped first.
    /// </remarks>
    public static int CompletedCapacity { get; set; } = 64;

    internal static Func<string?> CallerCore { get; set; } = CallerAddress;

    internal static Func<string, object?, ExcelObservableSource, object?> ObserveCore { get; set; } =
        ExcelAsyncUtil.Observe;

    /// <summary>
    /// Runs an async body as an Excel observable.
    /// </summary>
    /// <param name="functionName">The name ExcelDNA looks up in its native observable cache.</param>
    /// <param name="arguments">The call's arguments, exactly as Excel supplied them.</param>
    /// <param name="start">Builds the underlying observable when ExcelDNA subscribes.</param>
    /// <returns>
    /// The kept result when a computation with the same key already finished; otherwise what
    /// <c>ExcelAsyncUtil.Observe</c> returns.
    /// </returns>
    public static object? Observe(string functionName, object?[] arguments, Func<IObservable<object?>> start)
    {
        // The key describes the calculation, not the cell asking for it, so the first cell to reach
        // a callsite owns the computation and every later cell with the same call shares it.
        AsyncCallKey key = new(functionName, arguments);

        // Resolved before the lock is taken, so no Excel call is made while holding it. A null
        // caller is never recorded in Attached or Renewing.
        string? caller = CallerCore();

        // Work out what this entry is, and bind the caller to the computation, under one hold, so
        // that a computation finishing on another thread cannot land between the decision and the
        // commitment.
        int generation;
        object? replay;
        using (CompletedGate.EnterScope())
        {
            // A kept answer is returned without calling ObserveCore, so no observable is created
            // for it.
            if (Completed.TryGetValue(key, out replay))
            {
                // The computation already ran to completion and its answer was kept: the caller
                // simply receives the value.
                return replay;
            }
            else
            {
                generation = Generations.GetValueOrDefault(key);

                // A caller of a computation that finished without keeping its answer is served from
                // the previous generation once.
                if (Renewing.TryGetValue(key, out HashSet<string>? announced)
                    && caller is not null
                    && announced.Remove(caller))
                {
                    // Example: after one unkept finish the key is at generation 1. A caller listed
                    // in Renewing enters with generation 0, so ExcelDNA receives the original
                    // arguments. Every other caller gets generation 1 and a fresh source.
                    generation--;

                    // Once every released caller has been served, the entry is removed and all
                    // later entries use the current generation.
                    if (announced.Count == 0)
                    {
                        Renewing.Remove(key);
                    }
                }
                else
                {
                    // Recorded either way, so the caller is on file when the computation finishes.
                    if (!Attached.TryGetValue(key, out HashSet<string>? callers))
                    {
                        // Case-insensitive, like the sets Finished moves into Renewing, so
                        // addresses that differ only in case count as one caller.
                        Attached[key] = callers = new(StringComparer.OrdinalIgnoreCase);
                    }

                    if (caller is not null)
                    {
                        callers.Add(caller);
                    }
                }
            }
        }

        // The generation rides on the arguments passed to ExcelDNA, so a changed generation starts a
        // new source. A zero generation keeps the call's arguments exactly as Excel supplied them.
        object?[] keyed = generation == 0 ? arguments : new object?[] { arguments, "#async-generation", generation };

        // Example: generation 2 passes { arguments, "#async-generation", 2 }, which ExcelDNA sees
        // as a different call from generation 1. ObserveCore runs outside the lock.
        return ObserveCore(functionName, keyed, new ExcelObservableSource(() =>
        {
            // The calling cell is set while the body builds its observable, so the body sees the cell
            // that entered the call.
            string? previous = UdfAsync.CallingCell;
            // Restored in finally, so a body that throws or nests another call leaves CallingCell
            // as it found it.
            UdfAsync.CallingCell = caller;
            try
            {
                // KeepFinal sits between the body and the throttle: it records the final value and
                // reports whether the answer was kept when the body ends.
                return new ExcelObservableAdapter(
                    new ThrottledObservable(new KeepFinal(start(), key), ProgressInterval, null));
            }
            finally
            {
                UdfAsync.CallingCell = previous;
            }
        }));
    }

    /// <summary>Formats the sheet-qualified address of a cell.</summary>
    internal static string? SheetAddress(string sheetName, int row, int column) =>
        WorkbookAddress.FromSheetName(sheetName, row, column).ToString();

    // Returns the sheet-qualified address of the calling cell, resolved with xlfCaller and
    // xlSheetNm, or null when there is no calling cell.
    private static string? CallerAddress()
    {
        try
        {
            if (XlCall.Excel(XlCall.xlfCaller) is not ExcelReference reference)
            {
                return null;
            }

            if (XlCall.Excel(XlCall.xlSheetNm, reference) is not string sheet)
            {
                return null;
            }

            // Only the top-left cell is used, so a formula entered over several cells gets one
            // address.
            return SheetAddress(sheet, reference.RowFirst, reference.ColumnFirst);
        }
        catch (Exception)
        {
            // A missing caller must never become a calculation failure.
            return null;
        }
    }

    /// <summary>Forgets every keyed result. For tests and explicit "recalculate" hooks.</summary>
    public static void ClearCompleted()
    {
        using (CompletedGate.EnterScope())
        {
            // Cleared together, so afterwards every key is back at generation 0 and passes its
            // original arguments to ExcelDNA.
            Completed.Clear();
            CompletedOrder.Clear();
            Generations.Clear();
            Attached.Clear();
            Renewing.Clear();
        }
    }

    // Called when a computation ends. Its callers are released; when its answer was not kept, the
    // callsite moves to a new generation and the released callers are remembered in Renewing.
    private static void Finished(AsyncCallKey key, bool notKept)
    {
        using (CompletedGate.EnterScope())
        {
            // Callers are released whatever the outcome. When the answer was not kept, they move
            // to Renewing below.
            Attached.Remove(key, out HashSet<string>? callers);

            if (!notKept)
            {
                return;
            }

            // The bump makes ExcelDNA treat later entries as a different call from the one that
            // ended.
            Generations[key] = Generations.GetValueOrDefault(key) + 1;

            // With no recorded callers the set is empty and matches nobody, so every later entry
            // takes the new generation.
            Renewing[key] = callers ?? new(StringComparer.OrdinalIgnoreCase);
        }
    }

    // A finished result is kept against the key that describes it, so that a later call can be
    // answered without being recomputed. The bound keeps this from growing forever.
    private static void Keep(AsyncCallKey key, object? result)
    {
        using (CompletedGate.EnterScope())
        {
            if (!Completed.ContainsKey(key))
            {
                CompletedOrder.Enqueue(key);
            }

            Completed[key] = result;

            // A negative capacity counts as 0, so every result is dropped as soon as it is kept.
            // With the default of 64, keeping a 65th key evicts the oldest one.
            while (Completed.Count > Math.Max(0, CompletedCapacity) && CompletedOrder.TryDequeue(out AsyncCallKey? oldest))
            {
                Completed.Remove(oldest);
            }
        }
    }

    /// <summary>
    /// Records the final value of a computation and reports its outcome to the bridge when it ends.
    /// </summary>
    private sealed class KeepFinal : IObservable<object?>
    {
        private readonly IObservable<object?> source;
        private readonly AsyncCallKey key;

        public KeepFinal(IObservable<object?> source, AsyncCallKey key)
        {
            this.source = source;
            this.key = key;
        }

        public IDisposable Subscribe(IObserver<object?> observer) =>
            source.Subscribe(new Recorder(observer, key));

        // Forwards verbatim except for the one value that needs unwrapping and for the terminating
        // notification, which is what settles whether the computation's answer is kept.
        private sealed class Recorder : IObserver<object?>
        {
            private readonly IObserver<object?> downstream;
            private readonly AsyncCallKey key;
            private object? _last;
            private bool _hasLast;
            private bool _notKept;

            public Recorder(IObserver<object?> downstream, AsyncCallKey key)
            {
                this.downstream = downstream;
                this.key = key;
            }

            public void OnNext(object? value)
            {
                // Only the last value decides: a not-kept value followed by an ordinary one still
                // leaves the ordinary one kept.
                _notKept = value is UdfAsync.NotKeptResult;

                if (value is UdfAsync.NotKeptResult fallback)
                {
                    // A not-kept result is shown but never cached.
                    _hasLast = false;

                    // Only the wrapped value is passed on.
                    downstream.OnNext(fallback.Value);

                    return;
                }

                _last = value;
                _hasLast = true;
                downstream.OnNext(value);
            }

            public void OnCompleted()
            {
                // The callers are released first, then the answer is kept.
                AsyncUdfBridge.Finished(key, _notKept);

                // A body that completes without producing any value keeps nothing, so the next
                // call runs it again.
                if (!_notKept && _hasLast)
                {
                    Keep(key, _last);
                }

                downstream.OnCompleted();
            }

            public void OnError(Exception error)
            {
                // An error releases the callers, but it neither keeps an answer nor bumps the
                // generation.
                AsyncUdfBridge.Finished(key, false);
                downstream.OnError(error);
            }
        }
    }

    internal sealed class ExcelObservableAdapter : IExcelObservable
    {
        private readonly IObservable<object?> source;

        public ExcelObservableAdapter(IObservable<object?> source)
        {
            this.source = source;
        }

        public IDisposable Subscribe(IExcelObserver observer) => source.Subscribe(new Forwarder(observer));
    }

    private sealed class Forwarder : IObserver<object?>
    {
        private readonly IExcelObserver observer;

        public Forwarder(IExcelObserver observer)
        {
            this.observer = observer;
        }

        public void OnNext(object? value) => observer.OnNext(value);

        public void OnError(Exception error) => observer.OnError(error);

        public void OnCompleted() => observer.OnCompleted();
    }
}
