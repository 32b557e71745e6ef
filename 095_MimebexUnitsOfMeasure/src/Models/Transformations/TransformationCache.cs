using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Mimebex.UnitsOfMeasure.Models.Units;

namespace Mimebex.UnitsOfMeasure.Models.Transformations;

/// <summary>
/// Per-(source, target) memoization of <see cref="QuantityTransformation"/> lookups.
/// </summary>
/// <remarks>
/// <para>
/// Keys are the unit pair compared by reference, hashed from the object identity hashes.
/// </para>
/// </remarks>
internal sealed class TransformationCache
{
    /// <summary>
    /// Upper bound on cached unit pairs for the shared instance.
    /// </summary>
    internal const int DefaultMaxEntries = 65536;

    internal static readonly TransformationCache Default = new(DefaultMaxEntries);

    /// <summary>
    /// Two distinct Unit instances that compare equal still get separate entries.
    /// RuntimeHelpers.GetHashCode ignores any overridden GetHashCode.
    /// </summary>
    private sealed class ReferencePairComparer : IEqualityComparer<(Unit, Unit)>
    {
        internal static readonly ReferencePairComparer Instance = new();

        public bool Equals((Unit, Unit) x, (Unit, Unit) y)
        {
            return ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2);
        }

        public int GetHashCode((Unit, Unit) obj)
        {
            // Multiplying the second hash by 397 keeps (a, b) and (b, a) from always hashing the
            // same.
            return RuntimeHelpers.GetHashCode(obj.Item1) ^ (RuntimeHelpers.GetHashCode(obj.Item2) * 397);
        }
    }

    private readonly int _maxEntries;
    private readonly ConcurrentDictionary<(Unit, Unit), QuantityTransformation> _entries;
    private int _count;

    internal TransformationCache(int maxEntries)
    {
        _maxEntries = maxEntries;
        _entries = new ConcurrentDictionary<(Unit, Unit), QuantityTransformation>(ReferencePairComparer.Instance);
    }

    /// <summary>
    /// A volatile read, because other threads change the counter through Interlocked calls.
    /// </summary>
    internal int Count => Volatile.Read(ref _count);

    internal bool TryGet(Unit source, Unit target, out QuantityTransformation? transformation)
    {
        return _entries.TryGetValue((source, target), out transformation);
    }

    // Only registered units may be cached: unregistered user-derived units
    // (e.g. a ScaledShiftedUnit over a synthesized phrase like "2 m") are never
    // handed to RegisterTransformation, so caching their pairs could return a
    // transformation for a stale registration.
    internal void TryAdd(Unit source, Unit target, QuantityTransformation? transformation)
    {
        // Null results are not stored, so a failed lookup is tried again on the next request.
        if (transformation == null)
            return;
        if (!source.IsRegistered || !target.IsRegistered)
            return;

        // Incrementing before the insert reserves a slot, so concurrent adders cannot push the
        // count past _maxEntries.
        if (Interlocked.Increment(ref _count) > _maxEntries)
        {
            // Bound reached: stop growing rather than evicting.
            Interlocked.Decrement(ref _count);
            return;
        }

        // When another thread already stored this pair, its value stays in place. The reserved
        // slot is released so that Count matches the number of entries.
        if (!_entries.TryAdd((source, target), transformation!))
            Interlocked.Decrement(ref _count);
    }
}
