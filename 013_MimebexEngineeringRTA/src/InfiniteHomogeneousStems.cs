using Mimebex.Engineering.PTA.MathFunctions;
using Mimebex.Numerics.Laplace;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// The infinite-acting rate-time stems, built once per curve and then only re-read.
/// The Bessel products at every inversion abscissa are curve-independent and computed once.
/// </summary>
internal sealed class InfiniteHomogeneousStems
{
    private readonly double _cd;
    private readonly double[] _td;
    private readonly double[] _logTd;
    private readonly double[] _k0;
    private readonly double[] _k1;

    /// <summary>The skin of the build in flight (<see cref="BuildLogQd"/>'s argument).</summary>
    private double _skin;

    /// <summary>The cursor into the precomputed Bessel products; the Stehfest inversion walks the
    /// abscissae in the recorded order.</summary>
    private int _index;

    /// <summary>The inverse transform's Laplace-domain function, cached once rather than allocated
    /// per inversion.</summary>
    private readonly Func<double, double> _kernel;

    internal InfiniteHomogeneousStems(double cd)
    {
        // The field has no initializer, so it is set here; TryRate also resets it per sample.
        _representable = true;
        _cd = cd;

        // 64 samples log-evenly spaced between 1e2 and 1e9.
        _td = new double[64];
        _logTd = new double[64];
        // Each step multiplies td by exp(ln(1e7) / 63), about 1.29.
        double low = Math.Log(100.0), high = Math.Log(1e9);
        double spacing = (high - low) / 63.0;
        for (int i = 0; i < _td.Length; i++)
        {
            double td = Math.Exp(low + i * spacing);
            _td[i] = td;
            _logTd[i] = Math.Log(td);
        }

        var abscissae = RecordAbscissae(_td);
        _k0 = new double[abscissae.Length];
        _k1 = new double[abscissae.Length];
        // The Bessel values are stored by position, not by abscissa, so Kernel must be called in
        // exactly the recorded order and count.
        for (int i = 0; i < abscissae.Length; i++)
            InfiniteHomogeneousReservoir.KernelBessels(abscissae[i], ref _k0[i], ref _k1[i]);

        _kernel = Kernel;
    }

    /// <summary>Cleared by <see cref="Kernel"/> when an abscissa cannot be represented.</summary>
    private bool _representable;

    internal double[] LogTd => _logTd;

    /// <summary>The log dimensionless-rate samples for <paramref name="skinFactor"/> at the stem
    /// times, or null where a sample cannot be represented.</summary>
    internal double[] BuildLogQd(double skinFactor)
    {
        // There is no skin band check here: any skin is tried, and failures surface as null.
        _skin = skinFactor;
        // The cursor is rewound per build, so an earlier build that stopped on a null sample
        // leaves no offset behind.
        _index = 0;
        var values = new double[_td.Length];
        for (int i = 0; i < _td.Length; i++)
        {
            var rate = TryRate(_td[i]);
            if (rate is null) return null;
            values[i] = Math.Log(rate.Value);
        }
        return values;
    }

    /// <summary>The inversion abscissae the Stehfest inversion visits per time sample, in order.</summary>
    private static double[] RecordAbscissae(double[] td)
    {
        // Capacity starts at 64 · 14 = 896, doubles if the inversion visits more, and is trimmed
        // to the count afterwards. The 14 must match TryRate's term count.
        var recorded = new double[td.Length * 14];
        int count = 0;
        Func<double, double> probe = s =>
        {
            if (count == recorded.Length) Array.Resize(ref recorded, recorded.Length * 2);
            recorded[count++] = s;
            return 0.0;
        };
        foreach (double t in td)
            Stehfest.Inverse(probe, t, 14);
        if (count != recorded.Length) Array.Resize(ref recorded, count);
        return recorded;
    }

    private double? TryRate(double td)
    {
        _representable = true;
        double rate = Stehfest.Inverse(_kernel, td, 14);
        if (!_representable || !double.IsFinite(rate) || !(rate > 0)) return null;
        return rate;
    }

    private double Kernel(double s)
    {
        // A call past the recorded count throws IndexOutOfRangeException.
        int index = _index++;
        double pressure = InfiniteHomogeneousReservoir.PwdRinLaplaceSpace(s, _cd, _skin, _k0[index], _k1[index]);

        if (!RatePressureEquivalence.TryRateLaplace(pressure, s, out var rate))
        {
            _representable = false;
            return 0;
        }
        return rate;
    }
}
