using Mimebex.Numerics.Laplace;
using Mimebex.Engineering.PTA.RadialComposite;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// The radial-composite rate-time stems, built once per curve and then only re-read. The formation
/// impedance at every inversion abscissa is cached per (mobility ratio, front radius) pair.
/// </summary>
internal sealed class RadialCompositeStems
{
    /// <summary>The inverse transform's Laplace-domain function, cached once rather than allocated
    /// per inversion.</summary>
    private readonly Func<double, double> _kernel;

    // One impedance column per (mobilityRatio, frontRadiusD) pair.
    private readonly Dictionary<(double mobilityRatio, double frontRadiusD), double[]> _impedances = new();

    /// <summary>The per-abscissa formation impedance of the build in flight (set by
    /// <see cref="BuildLogQd"/>), which <see cref="Kernel"/> reads positionally.</summary>
    private double[] _impedance = Array.Empty<double>();

    /// <summary>The positional reader's cursor into <see cref="_impedance"/>.</summary>
    private int _index;

    /// <summary>The skin of the build in flight.</summary>
    private double _skin;

    /// <summary>Cleared by <see cref="Kernel"/> when an abscissa cannot be represented.</summary>
    private bool _representable = true;

    private readonly double _cd;
    private readonly double _storativityRatio;
    private readonly double[] _td;
    private readonly double[] _logTd;

    /// <summary>The stem's inversion abscissae, precomputed once in the order the Stehfest
    /// inversion visits them.</summary>
    private readonly double[] _abscissae;

    internal RadialCompositeStems(double cd, double storativityRatio)
    {
        _cd = cd;
        _storativityRatio = storativityRatio;

        // 64 samples log-evenly spaced between 1e2 and 1e9.
        _td = new double[64];
        _logTd = new double[64];
        double logLow = Math.Log(100.0), spacing = (Math.Log(1e9) - logLow) / 63.0;
        for (int i = 0; i < _td.Length; i++)
        {
            double td = Math.Exp(logLow + i * spacing);
            _td[i] = td;
            _logTd[i] = Math.Log(td);
        }

        _abscissae = RecordAbscissae(_td);
        _kernel = Kernel;
    }

    internal double[] LogTd => _logTd;

    /// <summary>The log dimensionless-rate samples for the given skin, mobility ratio and front
    /// radius at the stem times, or null where a sample cannot be represented.</summary>
    internal double[] BuildLogQd(double skinFactor, double mobilityRatio, double frontRadiusD)
    {
        // The front radius is validated before the cache lookup, so an invalid one never becomes a
        // key; mobilityRatio is not checked here.
        RadialCompositeModel.ValidateFrontRadiusD(frontRadiusD);
        var key = (mobilityRatio, frontRadiusD);
        // Keys compare exact doubles, so nearby values build separate columns. The cache only
        // grows, one column per distinct pair for the instance's life.
        if (!_impedances.TryGetValue(key, out var impedance))
        {
            // Build the column locally first: a half-built column must never be cached.
            impedance = BuildImpedance(mobilityRatio, frontRadiusD);
            // If BuildImpedance throws, nothing is stored and the next call rebuilds.
            _impedances[key] = impedance;
        }

        _skin = skinFactor;
        _impedance = impedance;
        // Skin, column and cursor must all be set before the first TryRate, because Kernel reads
        // all three.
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
        var recorded = new List<double>(td.Length * 14);
        Func<double, double> probe = s => { recorded.Add(s); return 0.0; };
        foreach (double t in td)
            Stehfest.Inverse(probe, t, 14);
        return recorded.ToArray();
    }

    /// <summary>The formation impedance at each inversion abscissa for one (mobility ratio, front
    /// radius) pair.</summary>
    private double[] BuildImpedance(double mobilityRatio, double frontRadiusD)
    {
        var impedance = new double[_abscissae.Length];
        for (int a = 0; a < _abscissae.Length; a++)
        {
            // The storativity ratio is fixed per instance, so the key needs only the other two
            // inputs.
            impedance[a] = RadialCompositeModel.FormationImpedance(_abscissae[a], mobilityRatio, _storativityRatio, frontRadiusD);
        }
        return impedance;
    }

    private double? TryRate(double td)
    {
        _representable = true;
        // The 14 terms must match RecordAbscissae, or Kernel's cursor would drift out of step with
        // the column.
        double rate = Stehfest.Inverse(_kernel, td, 14);
        if (!_representable || !double.IsFinite(rate) || !(rate > 0)) return null;
        return rate;
    }

    private double Kernel(double s)
    {
        // This positional read holds only while the inversion visits abscissae in the recorded
        // order. A cursor left by an earlier early return is cleared by the reset in BuildLogQd.
        double impedance = _impedance[_index++];
        double pressure = RadialCompositeModel.PwdInLaplaceSpace(s, _cd, _skin, impedance);

        if (!RatePressureEquivalence.TryRateLaplace(pressure, s, out var rate))
        {
            _representable = false;
            return 0;
        }
        return rate;
    }
}
