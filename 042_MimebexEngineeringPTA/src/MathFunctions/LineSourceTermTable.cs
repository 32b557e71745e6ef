/*
 * Caches line-source terms, -0.5 times the exponential integral of the negated argument, in an
 * open-addressing hash table keyed by the argument's exact bit pattern. Its arrays are rented from
 * the shared pool, so callers Rent a table, call Term repeatedly, then Return it.
 */
using System;
using System.Buffers;
using System.Numerics;

namespace Mimebex.Engineering.PTA.MathFunctions;

internal struct LineSourceTermTable
{
    private const int MinimumCapacity = 1024;
    private const int MaximumCapacity = 1048576;
    private const long EmptyKey = long.MinValue;
    private const ulong HashMultiplier = 0x9E3779B97F4A7C15;
    private long[] _keys;
    private double[] _values;
    private int _mask;
    private int _limit;

    internal int Count { get; private set; }

    public static LineSourceTermTable Rent(int mMax, int nMax)
    {
        // Sizes the table from the index bounds: for mMax = nMax = 2, 4*5*5*2 = 200 slots, which
        // is clamped up to 1024.
        return RentSlots((int)Math.Clamp(4L * (2L * mMax + 1L) * (2L * nMax + 1L) * 2L, MinimumCapacity, MaximumCapacity));
    }

    internal static LineSourceTermTable RentSlots(int slots)
    {
        int capacity = (int)BitOperations.RoundUpToPowerOf2((uint)slots);
        // The power-of-two capacity lets masking replace modulo. Stores stop at 70% load, for
        // example 714 of 1024 slots, so probing always reaches an empty slot.
        LineSourceTermTable table = new()
        {
            _keys = ArrayPool<long>.Shared.Rent(capacity),
            _values = ArrayPool<double>.Shared.Rent(capacity),
            _mask = capacity - 1,
            _limit = (capacity / 10) * 7,
        };
        // Pooled arrays may be longer than requested and hold old data, so only the first capacity
        // slots are marked empty and probed.
        table._keys.AsSpan(0, capacity).Fill(EmptyKey);
        return table;
    }

    public readonly void Return()
    {
        ArrayPool<long>.Shared.Return(_keys, clearArray: false);
        ArrayPool<double>.Shared.Return(_values, clearArray: false);
    }

    public double Term(double argument)
    {
        long key = BitConverter.DoubleToInt64Bits(argument);
        // Multiplicative hashing takes the high bits of the product, then masks them to the table
        // size.
        int slot = (int)((key * unchecked((long)HashMultiplier)) >>> 32) & _mask;
        while (_keys[slot] != EmptyKey)
        {
            if (_keys[slot] == key)
            {
                return _values[slot];
            }

            slot = (slot + 1) & _mask;
        }

        double term = -0.5 * ExponentialIntegral.Evaluate(-argument);
        // Once the table reaches its limit, terms are still computed and returned but are not
        // cached.
        if (Count < _limit)
        {
            _keys[slot] = key;
            _values[slot] = term;
            Count++;
        }
        return term;
    }
}
