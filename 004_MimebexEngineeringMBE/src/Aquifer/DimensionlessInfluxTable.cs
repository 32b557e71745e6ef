using System.Buffers;
using System.Numerics;

namespace Mimebex.Engineering.MBE.Aquifer;

/// <summary>
/// Memoises the van Everdingen-Hurst dimensionless influx function over the
/// distinct time-differences a simulation history actually produces.
/// </summary>
/// <remarks>
/// The finite-reservoir influx is a double sum of Bessel ratios and is costly
/// to evaluate. A pressure schedule of <c>n</c> timesteps reaches it with only
/// <c>n</c> distinct time-differences, but the convolution asks for it about
/// <c>n^2</c> times: every later request for the same time-difference repeats
/// an output the first request produced, and is answered from the table.
///
/// Requests are serial, so nothing synchronises.
/// </remarks>
internal struct DimensionlessInfluxTable
{
    // Capacity is sized from the schedule, clamped between these bounds and
    // rounded up to a power of two so that slots can be found by masking.
    private const int MinimumCapacity = 64;
    /// <summary>
    /// Growth stops at this size. Beyond it, new values are computed but no longer cached.
    /// </summary>
    private const int MaximumCapacity = 65536;
    private const int SlotsPerStep = 8;

    // The sentinel is the bit pattern of a quiet NaN, which no valid
    // time-difference produces.
    private const long EmptyKey = 0x7FF8000000000000L;
    private const ulong HashMultiplier = 11400714819323198485UL;

    // Null until an influx is first asked for, so a history that never models
    // an aquifer never touches the pool.
    private long[] _keys;
    private double[] _values;
    private int _mask;
    private int _limit;
    private int _count;

    internal int Count => _count;

    public static DimensionlessInfluxTable ForSteps(int steps)
    {
        var wanted = Math.Clamp(steps * SlotsPerStep, MinimumCapacity, MaximumCapacity);
        // For example, 100 steps want 800 slots, which rounds up to 1024 with a mask of 1023. Five
        // steps clamp to 64. Only the mask is stored until the first lookup.
        return new DimensionlessInfluxTable { _keys = null, _values = null, _mask = (int)BitOperations.RoundUpToPowerOf2((uint)wanted) - 1 };
    }

    /// <summary>Returns the buffers to the shared pool. A table that never allocated is a no-op.</summary>
    public readonly void Return()
    {
        if (_keys is null)
            return;

        ArrayPool<long>.Shared.Return(_keys);
        ArrayPool<double>.Shared.Return(_values);
    }

    public double Influx(double timeDifference, double reD)
    {
        if (_keys is null)
            Allocate();

        var key = BitConverter.DoubleToInt64Bits(timeDifference);
        // The key is the exact bit pattern, so only bit-identical time-differences share a slot,
        // and 0.0 and −0.0 are separate keys.
        var slot = unchecked((int)(((ulong)key * HashMultiplier) >> 32)) & _mask;

        // Linear probing never deletes, so an empty slot ends the chain.
        while (_keys[slot] != EmptyKey)
        {
            if (_keys[slot] == key)
                return _values[slot];
            slot = (slot + 1) & _mask;
        }

        var influx = VanEverdingenHurst.DimensionlessInfluxFinite(timeDifference, reD);

        // Past the ceiling every new time-difference is simply evaluated, not stored.
        if (_count < _limit)
        {
            _keys[slot] = key;
            _values[slot] = influx;
            _count++;

            // The load stays at or below 70%, so every probe reaches an empty slot and the loop
            // above always ends.
            if (_count >= _limit && _mask + 1 < MaximumCapacity)
                Grow();
        }

        return influx;
    }

    private void Allocate()
    {
        var capacity = _mask + 1;
        // Rent may return longer arrays, so only the first capacity slots are filled and reached
        // through the mask.
        _keys = ArrayPool<long>.Shared.Rent(capacity);
        _values = ArrayPool<double>.Shared.Rent(capacity);
        _keys.AsSpan(0, capacity).Fill(EmptyKey);
        // For example, a capacity of 1024 gives a limit of 716 entries.
        _limit = capacity * 7 / 10;
    }

    // Doubling keeps the load factor under 70%.
    private void Grow()
    {
        var capacity = (_mask + 1) * 2;
        var keys = ArrayPool<long>.Shared.Rent(capacity);
        var values = ArrayPool<double>.Shared.Rent(capacity);
        keys.AsSpan(0, capacity).Fill(EmptyKey);

        for (var slot = 0; slot <= _mask; slot++)
        {
            var key = _keys[slot];
            if (key == EmptyKey)
                continue;

            // This masks with the new capacity, because _mask still holds the old size.
            var rehashed = unchecked((int)(((ulong)key * HashMultiplier) >> 32)) & (capacity - 1);
            while (keys[rehashed] != EmptyKey)
                rehashed = (rehashed + 1) & (capacity - 1);

            keys[rehashed] = key;
            values[rehashed] = _values[slot];
        }

        // The old buffers go back to the pool only after every entry has been copied out.
        ArrayPool<long>.Shared.Return(_keys);
        ArrayPool<double>.Shared.Return(_values);
        _keys = keys;
        _values = values;
        _mask = capacity - 1;
        _limit = capacity * 7 / 10;
    }
}
