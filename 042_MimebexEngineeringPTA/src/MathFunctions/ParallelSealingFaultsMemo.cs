/*
 * Remembers one term per signed index, tagged with the bit pattern of the argument it was computed
 * for, in arrays rented from the shared pool.
 */
using System.Buffers;

namespace Mimebex.Engineering.PTA.MathFunctions;

internal struct ParallelSealingFaultsMemo
{
    private readonly long[] _arguments;
    private readonly double[] _terms;
    private readonly int _offset;

    private ParallelSealingFaultsMemo(long[] arguments, double[] terms, int offset)
    {
        _arguments = arguments;
        _terms = terms;
        _offset = offset;
    }

    public static ParallelSealingFaultsMemo Rent(int nMax)
    {
        // The offset nMax maps index -nMax to slot 0 and index 0 to slot nMax, the last of the
        // nMax + 1 guaranteed slots.
        int length = nMax + 1;
        return new ParallelSealingFaultsMemo(
            ArrayPool<long>.Shared.Rent(length),
            ArrayPool<double>.Shared.Rent(length),
            nMax);
    }

    public readonly void Return()
    {
        ArrayPool<long>.Shared.Return(_arguments, clearArray: false);
        ArrayPool<double>.Shared.Return(_terms, clearArray: false);
    }

    public readonly void Store(int index, long argumentBits, double term)
    {
        int slot = index + _offset;
        _arguments[slot] = argumentBits;
        _terms[slot] = term;
    }

    public readonly bool TryTake(int index, long argumentBits, out double term)
    {
        int slot = index + _offset;
        // A hit needs exactly the same argument bits. Otherwise term is set to 0 and the caller
        // must compute the value itself.
        if (_arguments[slot] == argumentBits)
        {
            term = _terms[slot];
            return true;
        }

        term = 0.0;
        return false;
    }
}
