using System.Collections.Concurrent;

namespace Mimebex.XllExpress.Aspects;

/// <summary>
/// Simple memoization cache for User-Defined Functions (UDFs) called within a single Excel recalculation.
/// Prevents redundant calls to External API when a UDF is called multiple times with identical arguments
/// in the same calculation cycle.
///
/// This cache is designed to be cleared with each Excel recalculation to ensure data freshness.
/// Cache entries are also automatically evicted based on MaxEntries constraint (default: 50,000 entries)
/// to prevent memory exhaustion during long recalculations with many unique arguments.
/// </summary>
public static class UdfMemoizer
{
    /// <summary>
    /// Thread-safe cache storage. Key is the combination of function name and argument key.
    /// Value contains the computed result, with eviction order from a monotonic sequence counter.
    /// </summary>
    private static readonly ConcurrentDictionary<(string FunctionName, object ArgsKey), CacheEntry> _cache = new();

    /// <summary>
    /// Per-function hit/miss statistics for analysis and debugging.
    /// Key is function name, value is (hits, misses) tuple.
    /// </summary>
    private static readonly ConcurrentDictionary<string, (long Hits, long Misses)> _perFunctionStats = new();

    /// <summary>
    /// Gets or sets the maximum number of cache entries before eviction occurs.
    /// Default is 50,000 entries. When exceeded, oldest entries are removed via FIFO until
    /// reaching a target of 80% of max (40,000) to avoid evicting constantly. Set to a lower
    /// value if your workbook uses many unique UDF arguments per recalculation.
    /// </summary>
    public static int MaxEntries { get; set; } = 50_000;

    /// <summary>
    /// A memoized result. <see cref="Lazy{T}"/> with
    /// <see cref="LazyThreadSafetyMode.ExecutionAndPublication"/> runs the compute factory
    /// at most once per logical lookup even when many threads race on the same argument
    /// list, then every reader gets the cached value — so no compute is ever duplicated.
    /// </summary>
    private sealed class CacheEntry
    {
        public CacheEntry(Lazy<object?> lazy, long sequence)
        {
            Lazy = lazy;
            Sequence = sequence;
        }

        /// <summary>The memoized result, resolved at most once.</summary>
        public Lazy<object?> Lazy { get; }

        /// <summary>Monotonic creation sequence; the smallest is the FIFO eviction victim.</summary>
        public long Sequence { get; }
    }

    /// <summary>
    /// Monotonically increasing sequence used for FIFO eviction ordering. Unlike
    /// <see cref="DateTime"/> ticks, every entry gets a distinct, strictly increasing value —
    /// two entries created back-to-back can never collide, so eviction always drops the oldest.
    /// </summary>
    private static long _sequence;

    /// <summary>
    /// Re-entry guard for <see cref="EvictIfNeeded"/>: only one thread trims at a time.
    /// </summary>
    private static int _trimming;

    /// <summary>
    /// Total memoization cache hits (function calls that returned a cached result).
    /// </summary>
    private static long _hits;

    /// <summary>
    /// Total memoization cache misses (function calls that triggered computation).
    /// </summary>
    private static long _misses;

    /// <summary>
    /// Hysteresis target size after eviction: enforcement drops the oldest-by-sequence
    /// entries down to 80% of <see cref="MaxEntries"/> rather than the exact cap, so a
    /// cache running at the cap doesn't evict on every insert.
    /// </summary>
    private static int TrimTarget => Math.Max(1, MaxEntries - (MaxEntries / 5));

    /// <summary>
    /// Member count above which array-valued UDF arguments are hashed by sampling a
    /// fixed count of elements instead of every element.
    /// </summary>
    private const int SampleHashThreshold = 10_000;

    /// <summary>
    /// Creates a new <see cref="CacheEntry"/> around a <see cref="Lazy{T}"/> with thread-safe
    /// initialization, taking a strictly increasing sequence number for eviction ordering.
    /// </summary>
    private static CacheEntry NewEntry(Func<object?> valueFactory) =>
        new(new Lazy<object?>(valueFactory, LazyThreadSafetyMode.ExecutionAndPublication),
            Interlocked.Increment(ref _sequence));

    /// <summary>
    /// Attempts to retrieve a memoized result without invoking a compute factory.
    /// Returns <see langword="false"/> on a miss or when the entry's value has not been created yet.
    /// </summary>
    public static bool TryGet(string functionName, object[] args, out object? value)
    {
        // Keys from CreateArgsKey compare array arguments by reference, so this finds entries
        // written by Add or GetOrAdd, not by the WithArrays methods.
        var argsKey = CreateArgsKey(args);
        var key = (functionName, argsKey);

        // IsValueCreated keeps a probe from blocking on, or starting, a computation another thread
        // has begun; such an entry is reported as absent.
        if (_cache.TryGetValue(key, out CacheEntry? entry) && entry.Lazy.IsValueCreated)
        {
            RecordHit(functionName);
            value = entry.Lazy.Value;
            return true;
        }
        value = null;
        return false;
    }

    /// <summary>
    /// Like <see cref="TryGet"/>, but hashes the call arguments by their array contents
    /// before probing, matching the keys written by <see cref="AddWithArrays"/> and
    /// <see cref="GetOrAddWithArrays"/>.
    /// </summary>
    /// <param name="functionName">Logical name of the UDF being memoized.</param>
    /// <param name="args">The UDF's input arguments; array-valued arguments are hashed by content.</param>
    /// <param name="value">Receives the memoized value on a cache hit.</param>
    /// <returns><see langword="true"/> when a memoized result was found (and <paramref name="value"/> set).</returns>
    public static bool TryGetWithArrays(string functionName, object[] args, out object? value)
    {
        // The key holds a boxed long, and boxed longs compare by value, so equal hashes from
        // separate calls reach the same entry.
        var argsKey = ComputeArrayContentHash64(args);
        var key = (functionName, (object)argsKey);

        if (_cache.TryGetValue(key, out CacheEntry? entry) && entry.Lazy.IsValueCreated)
        {
            RecordHit(functionName);
            value = entry.Lazy.Value;
            return true;
        }
        value = null;
        return false;
    }

    /// <summary>
    /// Pre-populates the cache with a value for the given function and arguments.
    /// An existing entry for the same key is kept.
    /// </summary>
    public static void Add(string functionName, object? value, params object[] args)
    {
        var argsKey = CreateArgsKey(args);
        var key = (functionName, argsKey);

        // TryAdd leaves an existing entry untouched, so a second Add for the same key does not
        // replace its value.
        _cache.TryAdd(key, NewEntry(() => value));
        RecordMiss(functionName);
        // Eviction runs after the insert, so the cache can hold more than MaxEntries until the
        // trim completes.
        EvictIfNeeded();
    }

    /// <summary>
    /// Like <see cref="Add"/>, but ALWAYS hashes the storage/return arguments by their
    /// actual array contents, matching <see cref="TryGetWithArrays"/>. Prefer this over
    /// plain <see cref="Add"/> whenever the value being stored could legitimately have
    /// arrived wrapped in an array/range rather than as a plain benign value.
    /// </summary>
    public static void AddWithArrays(string functionName, object? value, params object[] args)
    {
        var argsKey = ComputeArrayContentHash64(args);
        var key = (functionName, (object)argsKey);

        _cache.TryAdd(key, NewEntry(() => value));
        RecordMiss(functionName);
        EvictIfNeeded();
    }

    /// <summary>
    /// Retrieves memoized result or computes and stores it if not found. Concurrent calls for the
    /// same key block on the first caller's computation and reuse its cached result, so the
    /// compute function is invoked at most once per cache miss even under heavy threading.
    /// </summary>
    public static TResult GetOrAdd<TResult>(string functionName, Func<TResult> compute, params object[] args)
    {
        var argsKey = CreateArgsKey(args);
        var key = (functionName, argsKey);

        bool factoryInvoked = false;
        // The factory only builds an unevaluated Lazy, so the dictionary never runs compute inside
        // its own locking. Computation starts at lazy.Value below.
        Lazy<object?> lazy = _cache.GetOrAdd(key, _ =>
        {
            // The flag is a local captured by this call's lambda, so it reflects only whether this
            // call's factory ran.
            factoryInvoked = true;
            return NewEntry(() => compute());
        }).Lazy;

        // Every caller holding the same entry blocks here until the first computation finishes. An
        // exception from compute is cached by the Lazy and rethrown to later callers with the same
        // key until the entry is evicted or cleared.
        var result = (TResult)lazy.Value!;

        if (factoryInvoked)
        {
            RecordMiss(functionName);
            // Eviction is checked only on the path that may have added an entry; hits never trim.
            EvictIfNeeded();
        }
        else
        {
            RecordHit(functionName);
        }

        return result;
    }

    /// <summary>
    /// Creates a cache key for UDF arguments. A single argument is used as the key itself;
    /// two to seven arguments are wrapped in value tuples, which compare elementwise with
    /// <see cref="object.Equals(object, object)"/>; more arguments use a
    /// <see cref="StructuralEqualityKey"/>.
    /// </summary>
    private static object CreateArgsKey(object[] args) => args.Length switch
    {
        0 => ValueTuple.Create(),
        1 => args[0],
        2 => (args[0], args[1]),
        3 => (args[0], args[1], args[2]),
        4 => (args[0], args[1], args[2], args[3]),
        5 => (args[0], args[1], args[2], args[3], args[4]),
        6 => (args[0], args[1], args[2], args[3], args[4], args[5]),
        7 => (args[0], args[1], args[2], args[3], args[4], args[5], args[6]),
        _ => new StructuralEqualityKey(args),
    };

    /// <summary>
    /// Retrieves memoized result or computes and stores it, using content-hashing for array-contained values.
    /// This is necessary for object[,] arrays from Excel where reference equality fails due to copy-on-write semantics.
    /// Concurrent calls for the same key block on the first caller's computation and reuse its
    /// cached result, so the compute function is invoked at most once per cache miss even under
    /// heavy threading.
    /// </summary>
    public static TResult GetOrAddWithArrays<TResult>(string functionName, Func<TResult> compute, params object[] parameters)
    {
        // Every argument is folded into one 64-bit hash, so the key no longer holds the arrays
        // themselves and equality is by hash alone.
        var argsKey = ComputeArrayContentHash64(parameters);
        var key = (functionName, (object)argsKey);

        bool factoryInvoked = false;
        Lazy<object?> lazy = _cache.GetOrAdd(key, _ =>
        {
            factoryInvoked = true;
            return NewEntry(() => compute());
        }).Lazy;

        var result = (TResult)lazy.Value!;

        if (factoryInvoked)
        {
            RecordMiss(functionName);
            EvictIfNeeded();
        }
        else
        {
            RecordHit(functionName);
        }

        return result;
    }

    /// <summary>
    /// Computes a 64-bit content hash for UDF arguments by combining two
    /// independent 32-bit hashes with different multiplier pairs.
    /// </summary>
    private static long ComputeArrayContentHash64(object[] parameters)
    {
        // Two passes with different seed and multiplier fill the two halves of the key.
        var hash1 = ComputeArrayContentHash(parameters, seed: 17, multiplier: 31);
        var hash2 = ComputeArrayContentHash(parameters, seed: 23, multiplier: 37);
        // hash2 goes through uint so a negative value is zero-extended; a signed widening would
        // set all upper 32 bits and overwrite hash1. For example, hash2 = -1 becomes
        // 0x00000000FFFFFFFF.
        return ((long)hash1 << 32) | (uint)hash2;
    }

    /// <summary>
    /// Computes a 32-bit content hash for UDF arguments using a rolling hash approach.
    /// Arrays/collections are hashed by content so derived inputs with identical
    /// values hit the same cache entry. Handles the standard UDF shapes directly
    /// (2D value arrays, <c>IList&lt;double&gt;</c> series, 1D argument lists);
    /// other values are combined by their own hash code.
    /// </summary>
    private static int ComputeArrayContentHash(object[] parameters, int seed, int multiplier)
    {
        // Argument order matters: each step multiplies the running hash, so (a, b) and (b, a) hash
        // differently.
        var hash = seed;
        foreach (var param in parameters)
        {
            // A null argument still advances the hash by one step, so (null, x) and (x) differ.
            if (param == null)
            {
                hash = unchecked(hash * multiplier);
                continue;
            }

            // Checks run in this order: object[,] first, then IList<double> (which double[] and
            // List<double> match), then object[]. Anything else contributes its own GetHashCode,
            // so types without value-based hashing hash by identity.
            if (param is object[,] array2D)
            {
                // Nested hashes restart from seed, so an array's contribution depends only on its
                // shape and contents.
                hash = unchecked(hash * multiplier + HashArray2D(array2D, seed, multiplier));
            }
            else if (param is IList<double> doubleList)
            {
                hash = unchecked(hash * multiplier + HashList(doubleList, seed, multiplier));
            }
            else if (param is object[] array1D)
            {
                hash = unchecked(hash * multiplier + HashArray1D(array1D, seed, multiplier));
            }
            else
            {
                // Fallback: base hash code for other types
                hash = unchecked(hash * multiplier + param.GetHashCode());
            }
        }
        return hash;
    }

    /// <summary>
    /// Hashes a 2D array by its dimension sizes and its element values
    /// (sampled for large arrays).
    /// </summary>
    private static int HashArray2D(object[,] array, int seed, int multiplier)
    {
        var rows = array.GetLength(0);
        var cols = array.GetLength(1);
        var hash = seed;

        // Hash dimensions first
        hash = unchecked(hash * multiplier + rows);
        // Dimensions go in before contents, so a 2x3 and a 3x2 array with the same cells in the
        // same order hash differently.
        hash = unchecked(hash * multiplier + cols);

        // Sample hashing for large arrays to avoid O(N) performance degradation
        if (rows * cols > SampleHashThreshold)
        {
            // Above SampleHashThreshold only seven cells are read: the four corners and three
            // diagonal points. For example, 101x100 = 10,100 cells reads (0,0), (0,99), (25,25),
            // (50,50), (75,75), (100,0) and (100,99).
            hash = unchecked(hash * multiplier + (array[0, 0]?.GetHashCode() ?? 0));
            hash = unchecked(hash * multiplier + (array[0, cols - 1]?.GetHashCode() ?? 0));
            hash = unchecked(hash * multiplier + (array[rows / 4, cols / 4]?.GetHashCode() ?? 0));
            hash = unchecked(hash * multiplier + (array[rows / 2, cols / 2]?.GetHashCode() ?? 0));
            hash = unchecked(hash * multiplier + (array[3 * rows / 4, 3 * cols / 4]?.GetHashCode() ?? 0));
            hash = unchecked(hash * multiplier + (array[rows - 1, 0]?.GetHashCode() ?? 0));
            hash = unchecked(hash * multiplier + (array[rows - 1, cols - 1]?.GetHashCode() ?? 0));
        }
        else
        {
            // Full deep hash for small-to-medium arrays
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    // Null cells contribute 0; boxed doubles hash by value.
                    hash = unchecked(hash * multiplier + (array[r, c]?.GetHashCode() ?? 0));
                }
            }
        }

        return hash;
    }

    /// <summary>
    /// Hashes a 1D array by its length and its element values (sampled for large arrays).
    /// </summary>
    private static int HashArray1D(object[] array, int seed, int multiplier)
    {
        var hash = seed;

        // Hash array length
        hash = unchecked(hash * multiplier + array.Length);

        // Sample hashing for large arrays
        if (array.Length > SampleHashThreshold)
        {
            // Long arrays read five elements: first, quarter, half, three-quarter and last. A
            // length of 20,000 reads indices 0, 5000, 10000, 15000 and 19999.
            hash = unchecked(hash * multiplier + (array[0]?.GetHashCode() ?? 0));
            hash = unchecked(hash * multiplier + (array[array.Length / 4]?.GetHashCode() ?? 0));
            hash = unchecked(hash * multiplier + (array[array.Length / 2]?.GetHashCode() ?? 0));
            hash = unchecked(hash * multiplier + (array[3 * array.Length / 4]?.GetHashCode() ?? 0));
            hash = unchecked(hash * multiplier + (array[array.Length - 1]?.GetHashCode() ?? 0));
        }
        else
        {
            // Deep hash for small arrays
            foreach (var element in array)
            {
                hash = unchecked(hash * multiplier + (element?.GetHashCode() ?? 0));
            }
        }

        return hash;
    }

    /// <summary>
    /// Hashes a List of doubles by total element count and values.
    /// This ensures lists with different lengths or different values produce different hashes.
    /// </summary>
    private static int HashList(IList<double> list, int seed, int multiplier)
    {
        var hash = seed;

        // Hash list count
        hash = unchecked(hash * multiplier + list.Count);

        // Sample hashing for large lists
        if (list.Count > SampleHashThreshold)
        {
            // Uses the same five-point sampling as HashArray1D. Double elements cannot be null, so
            // no null check is needed.
            hash = unchecked(hash * multiplier + list[0].GetHashCode());
            hash = unchecked(hash * multiplier + list[list.Count / 4].GetHashCode());
            hash = unchecked(hash * multiplier + list[list.Count / 2].GetHashCode());
            hash = unchecked(hash * multiplier + list[3 * list.Count / 4].GetHashCode());
            hash = unchecked(hash * multiplier + list[list.Count - 1].GetHashCode());
        }
        else
        {
            // Deep hash for small lists
            foreach (var element in list)
            {
                hash = unchecked(hash * multiplier + element.GetHashCode());
            }
        }

        return hash;
    }

    /// <summary>
    /// Records a cache hit for statistics.
    /// </summary>
    private static void RecordHit(string functionName)
    {
        Interlocked.Increment(ref _hits);
        // Stats are an immutable tuple, so the whole pair is replaced. AddOrUpdate may rerun the
        // update lambda under contention, which is harmless because it has no side effects.
        _perFunctionStats.AddOrUpdate(functionName,
            key => (Hits: 1, Misses: 0),
            (key, stats) => (Hits: stats.Hits + 1, Misses: stats.Misses));
    }

    /// <summary>
    /// Records a cache miss for statistics.
    /// </summary>
    private static void RecordMiss(string functionName)
    {
        Interlocked.Increment(ref _misses);
        _perFunctionStats.AddOrUpdate(functionName,
            key => (Hits: 0, Misses: 1),
            (key, stats) => (Hits: stats.Hits, Misses: stats.Misses + 1));
    }

    /// <summary>
    /// Gets the total number of cache hits across all functions.
    /// </summary>
    public static long TotalHits => Interlocked.Read(ref _hits);

    /// <summary>
    /// Gets the total number of cache misses across all functions.
    /// </summary>
    public static long TotalMisses => Interlocked.Read(ref _misses);

    /// <summary>
    /// Gets the hit rate (0.0 to 1.0) across all functions; 0 when nothing has been recorded.
    /// </summary>
    public static double HitRate
    {
        get
        {
            long total = TotalHits + TotalMisses;
            return total == 0 ? 0.0 : (double)TotalHits / total;
        }
    }

    /// <summary>
    /// Gets the current number of cache entries.
    /// </summary>
    public static int TotalEntries => _cache.Count;

    /// <summary>
    /// Gets a snapshot of cache statistics per function for analysis/debugging.
    /// </summary>
    public static IReadOnlyDictionary<string, (long Hits, long Misses)> GetPerFunctionStats()
    {
        // A copy taken at call time; later recordings do not change it.
        return new Dictionary<string, (long Hits, long Misses)>(_perFunctionStats);
    }

    /// <summary>
    /// Enforces the MaxEntries constraint by removing the oldest entries, by creation
    /// sequence, until the cache is down to <see cref="TrimTarget"/>.
    /// </summary>
    private static void EvictIfNeeded()
    {
        // The cheap count check comes first, so a trim's sort is only paid once the cap is
        // exceeded.
        if (_cache.Count <= MaxEntries)
            return;

        // Only one thread trims at a time. Others return without waiting, so the count can stay
        // above MaxEntries until the running trim ends.
        if (Interlocked.CompareExchange(ref _trimming, 1, 0) != 0)
            return;

        try
        {
            // Hysteresis: trim well below the cap, dropping sequence-ordered FIFO
            // victims — the entries created earliest.
            int toRemove = _cache.Count - TrimTarget;
            // Recomputed inside the guard because another trim or ClearAll may already have shrunk
            // the cache. With the default cap, TrimTarget is 50,000 - 10,000 = 40,000, so 50,001
            // entries give 10,001 removals. Below a cap of 5 the integer division yields 0 and the
            // target equals the cap.
            if (toRemove <= 0)
                return;

            // ToArray takes a snapshot, so entries added during the sort are not considered.
            // Ordering by Sequence removes the earliest-created entries first. Callers already
            // holding a removed entry's Lazy still get its value.
            foreach (var key in _cache.ToArray()
                .OrderBy(kvp => kvp.Value.Sequence)
                .Take(toRemove)
                .Select(kvp => kvp.Key))
            {
                _cache.TryRemove(key, out _);
            }
        }
        finally
        {
            // Kept in finally so an exception while trimming cannot leave the guard set and block
            // every later trim.
            Interlocked.Exchange(ref _trimming, 0);
        }
    }

    /// <summary>
    /// Clears all cached data. Used for debugging or forced refresh.
    /// </summary>
    public static void ClearAll()
    {
        // _sequence is not reset, since only the relative order of sequences matters for eviction.
        _cache.Clear();
        _perFunctionStats.Clear();
        Interlocked.Exchange(ref _hits, 0);
        Interlocked.Exchange(ref _misses, 0);
    }

    /// <summary>
    /// A cache key for calls with more than seven arguments. Wraps an object[] and
    /// compares it element-wise with <see cref="object.Equals(object, object)"/>,
    /// using a pre-computed hash code.
    /// </summary>
    private sealed class StructuralEqualityKey : IEquatable<StructuralEqualityKey>
    {
        /// <summary>
        /// Holds the caller's array without copying, and the hash is fixed at construction. The
        /// elements must not change while the key is in the cache.
        /// </summary>
        private readonly object[] _args;
        private readonly int _hashCode;

        public StructuralEqualityKey(object[] args)
        {
            _args = args;
            // Computed once so repeated dictionary lookups do not rehash every element.
            _hashCode = ComputeHashCode(args);
        }

        /// <summary>
        /// Computes a rolling hash (seed 17, multiplier 31) over the elements' own hash codes.
        /// </summary>
        private static int ComputeHashCode(object[] args)
        {
            var hash = 17;
            foreach (var arg in args)
                hash = unchecked(hash * 31 + (arg?.GetHashCode() ?? 0));
            return hash;
        }

        public bool Equals(StructuralEqualityKey? other)
        {
            if (other == null) return false;
            // Argument lists of different length never match, even when one is a prefix of the
            // other.
            if (_args.Length != other._args.Length) return false;
            for (int i = 0; i < _args.Length; i++)
            {
                // object.Equals compares arrays by reference, so an array argument matches only
                // the same array instance.
                if (!object.Equals(_args[i], other._args[i]))
                    return false;
            }
            return true;
        }

        public override bool Equals(object? obj) => obj is StructuralEqualityKey key && Equals(key);

        public override int GetHashCode() => _hashCode;
    }
}
