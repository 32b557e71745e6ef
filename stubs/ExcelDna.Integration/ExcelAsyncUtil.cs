// Stand-in for Excel-DNA (ExcelDna.Integration.ExcelAsyncUtil and its observable types), which no
// registry here serves. Excel cannot run here, so there is no Excel main thread to marshal to: a
// queued macro runs at once on the calling thread, and an observed computation is kept by its
// function name and arguments, answering #N/A until its first value arrives, as Excel-DNA does
// for a cell whose asynchronous result is still pending.
using System.Collections.Concurrent;
using System.Diagnostics;

namespace ExcelDna.Integration;

public delegate void ExcelAction();

public delegate IExcelObservable ExcelObservableSource();

public interface IExcelObservable
{
    IDisposable Subscribe(IExcelObserver observer);
}

public interface IExcelObserver
{
    void OnCompleted();

    void OnError(Exception exception);

    void OnNext(object value);
}

public static class ExcelAsyncUtil
{
    private static readonly ConcurrentDictionary<(string Name, object? Parameters), Topic> Topics =
        new(new TopicKeyComparer());

    public static void QueueAsMacro(ExcelAction action) => QueueAsMacro(_ => action(), null);

    public static void QueueAsMacro(SendOrPostCallback callback, object? state)
    {
        // A queued macro's failure never reaches the code that queued it.
        try
        {
            callback(state);
        }
        catch (Exception ex)
        {
            Trace.TraceError("Queued macro failed: {0}", ex);
        }
    }

    /// <summary>
    /// The current value of the observable made by <paramref name="observableSource"/> for this
    /// function name and these arguments. The first call with a new key subscribes; the answer is
    /// #N/A until the observable has produced a value, and after it has completed, its last value.
    /// </summary>
    public static object Observe(string callerFunctionName, object? callerParameters, ExcelObservableSource observableSource)
    {
        Topic topic = Topics.GetOrAdd((callerFunctionName, callerParameters), _ => new Topic());
        topic.Start(observableSource);
        return topic.Value;
    }

    private sealed class Topic : IExcelObserver
    {
        private readonly Lock _gate = new();
        private bool _started;
        private bool _hasValue;
        private object _value = ExcelError.ExcelErrorNA;

        public object Value
        {
            get
            {
                using (_gate.EnterScope())
                {
                    return _hasValue ? _value : ExcelError.ExcelErrorNA;
                }
            }
        }

        public void Start(ExcelObservableSource source)
        {
            using (_gate.EnterScope())
            {
                if (_started)
                {
                    return;
                }

                _started = true;
            }

            try
            {
                source().Subscribe(this);
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        public void OnNext(object value) => Set(value);

        public void OnError(Exception exception) => Set(ExcelIntegration.HandleUnhandledException(exception));

        public void OnCompleted()
        {
        }

        private void Set(object value)
        {
            using (_gate.EnterScope())
            {
                _value = value;
                _hasValue = true;
            }
        }
    }

    // Arguments arrive as arrays (and arrays of arrays), so keys compare element by element.
    private sealed class TopicKeyComparer : IEqualityComparer<(string Name, object? Parameters)>
    {
        public bool Equals((string Name, object? Parameters) x, (string Name, object? Parameters) y) =>
            string.Equals(x.Name, y.Name, StringComparison.Ordinal) && ValueEquals(x.Parameters, y.Parameters);

        public int GetHashCode((string Name, object? Parameters) key) =>
            HashCode.Combine(StringComparer.Ordinal.GetHashCode(key.Name ?? string.Empty), ValueHash(key.Parameters));

        private static bool ValueEquals(object? a, object? b)
        {
            if (a is Array left && b is Array right)
            {
                if (left.Rank != right.Rank || left.Length != right.Length)
                {
                    return false;
                }

                for (int d = 0; d < left.Rank; d++)
                {
                    if (left.GetLength(d) != right.GetLength(d))
                    {
                        return false;
                    }
                }

                var leftItems = left.Cast<object?>().GetEnumerator();
                var rightItems = right.Cast<object?>().GetEnumerator();
                while (leftItems.MoveNext() && rightItems.MoveNext())
                {
                    if (!ValueEquals(leftItems.Current, rightItems.Current))
                    {
                        return false;
                    }
                }

                return true;
            }

            return Equals(a, b);
        }

        private static int ValueHash(object? value)
        {
            if (value is not Array array)
            {
                return value?.GetHashCode() ?? 0;
            }

            var hash = new HashCode();
            hash.Add(array.Length);
            foreach (object? item in array)
            {
                hash.Add(ValueHash(item));
            }

            return hash.ToHashCode();
        }
    }
}
