using Mimebex.Engineering.PTA.HorizontalWell;
using Mimebex.Numerics.Laplace;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// The horizontal-well rate-time stems, built once per curve and then only re-read.
/// </summary>
internal sealed class HorizontalWellStems
{
    /// <summary>The stem's lower edge in half-length dimensionless time t<sub>DL</sub>.</summary>
    internal const double StemTdLMin = 1e-4;

    /// <summary>See <see cref="StemTdLMin"/>.</summary>
    internal const double StemTdLMax = 1e8;

    /// <summary>The stem's Laplace inversion Stehfest term count.</summary>
    internal const int StehfestTermCount = 10;

    /// <summary>ln(4) - γ (Euler's constant).</summary>
    internal const double JacobLohmanConstant = 0.8090786962183577;

    /// <summary>The largest wellbore-radius dimensionless time kept on the stem grid.</summary>
    internal const double TimeBoundMax = 1e15;

    /// <summary>−ln(x<sub>D</sub>/2): the line-source half-length skin.</summary>
    internal static double PseudoSkin(double dimensionlessHalfLength) => -Math.Log(dimensionlessHalfLength / 2.0);

    /// <summary>
    /// Each build writes _skin and _representable, and Kernel reads them, so builds on one instance
    /// must not overlap.
    /// </summary>
    private readonly double _cdL;
    private readonly double _hD;
    private readonly double _zwD;
    private readonly double _rwD;
    private readonly double _ld;
    private readonly double _ld2;
    private readonly double[] _tdL;
    private readonly double[] _td;
    private readonly double[] _logTd;
    private readonly double[] _abscissae;
    private readonly double _minImpedance;

    /// <summary>The skin of the build in flight, set by <see cref="BuildLogQd"/>.</summary>
    private double _skin;

    /// <summary>The inverse transform's Laplace-domain function, cached once rather than allocated
    /// per inversion.</summary>
    private readonly Func<double, double> _kernel;

    /// <summary>Cleared by <see cref="Kernel"/> when an abscissa cannot be represented.</summary>
    private bool _representable = true;

    internal HorizontalWellStems(double cd, double halfLengthFt, double hD, double zwD, double rwD)
    {
        // The stem is always built for InfiniteReservoir.
        ValidateShippedKind(HorizontalWellKind.InfiniteReservoir);
        ValidateGeometry(halfLengthFt, hD, zwD, rwD);

        _hD = hD;
        _zwD = zwD;
        _rwD = rwD;
        // rwD has been checked to lie in (0, 0.5), so lD exceeds 2 and every tD exceeds its tDL.
        // Example: rwD = 0.001 gives lD = 1000 and lD² = 1e6, so cd = 1000 becomes cdL = 1e-3.
        _ld = 1.0 / rwD;
        _ld2 = _ld * _ld;

        // tD = tDL · lD², with lD = 1 / rwD.
        _cdL = cd / _ld2;
        _tdL = new double[64];
        _td = new double[64];
        _logTd = new double[64];
        // Each step multiplies tDL by exp(ln(1e12) / 63), about 1.55.
        double logLow = Math.Log(StemTdLMin), spacing = (Math.Log(StemTdLMax) - logLow) / 63.0;
        for (int i = 0; i < _tdL.Length; i++)
        {
            double t = Math.Exp(logLow + i * spacing);
            _tdL[i] = t;
            _td[i] = t * _ld2;
            _logTd[i] = Math.Log(_td[i]);
        }

        // The grid then runs only to the last sample whose tD is not above TimeBoundMax.
        int inRange = 0;
        while (inRange < _tdL.Length && _tdL[inRange] * _ld2 <= TimeBoundMax) inRange++;
        // Example: rwD = 1e-4 gives lD² = 1e8, so only tDL ≤ 1e7 survives and samples 0 to 57 (58
        // of 64) are kept. With rwD = 0.001 every sample stays, the last at tD = 1e14.
        Array.Resize(ref _tdL, inRange);
        Array.Resize(ref _td, inRange);
        Array.Resize(ref _logTd, inRange);

        // Probe the impedance along the same inversion abscissae the build replays
        // (HorizontalWellModel.SandfaceImpedance): a skin whose sum would touch zero there
        // is not representable.
        _abscissae = RecordAbscissae(_tdL);
        // The minimum is taken over SandfaceImpedance itself rather than s times a pressure, and
        // non-finite values are skipped; with no finite value it stays +infinity.
        _minImpedance = ComputeMinImpedance(_abscissae);
        _kernel = Kernel;
    }

    internal double[] LogTd => _logTd;
    internal double[] Td => _td;
    internal double[] TdL => _tdL;
    internal double LD => _ld;
    internal double Hd => _hD;
    internal double ZwD => _zwD;
    internal double RwD => _rwD;
    internal double MinImpedance => _minImpedance;

    /// <summary>The lower edge of the constant-skin band (-<see cref="MinImpedance"/>).</summary>
    internal double SkinBandLowerBound => -_minImpedance;

    /// <summary>Only the infinite-reservoir horizontal stem is shipped.</summary>
    internal static void ValidateShippedKind(HorizontalWellKind kind)
    {
        // The closed-box (FiniteReservoir) kind is refused here, ahead of ValidateKind, so it gets
        // its own message.
        if (kind == HorizontalWellKind.FiniteReservoir)
            throw new ArgumentOutOfRangeException(nameof(kind), kind,
                "The closed-box horizontal stem is not shipped: its boundary problem is different " +
                "and its skin band has not been measured. Use InfiniteReservoir.");
        HorizontalWellParameters.ValidateKind(kind);
    }

    internal static void ValidateGeometry(double halfLengthFt, double hD, double zwD, double rwD)
    {
        // Each check pairs IsFinite with the bound, so NaN and infinities fail as well.
        if (!double.IsFinite(halfLengthFt) || halfLengthFt <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(halfLengthFt), halfLengthFt,
                "Horizontal-well half-length L must be a finite value greater than zero.");
        if (!double.IsFinite(hD) || hD <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(hD), hD,
                "Dimensionless thickness h_D = h / L must be a finite value greater than zero.");
        if (!double.IsFinite(rwD) || rwD <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(rwD), rwD,
                "Dimensionless wellbore radius r_wD = r_w / L must be a finite value greater than zero.");
        if (!double.IsFinite(zwD) || zwD <= 0.0 || zwD >= hD)
            throw new ArgumentOutOfRangeException(nameof(zwD), zwD,
                "Dimensionless standoff z_wD = z_w / L must lie strictly between 0 and h_D.");
        // This runs after rwD is known to be finite and positive, so the accepted range is (0,
        // 0.5).
        if (rwD >= 0.5)
            throw new ArgumentOutOfRangeException(nameof(rwD), rwD,
                "Dimensionless wellbore radius r_wD = r_w / L must be below one half: the drainhole " +
                "must be longer than its own diameter.");
        // Example: hD = 0.1 and rwD = 0.001 allow zwD only in (0.001, 0.099).
        if (!(zwD > rwD) || !(zwD < hD - rwD))
            throw new ArgumentOutOfRangeException(nameof(zwD), zwD,
                "Dimensionless standoff z_wD = z_w / L must leave a clearance of r_wD from the top and " +
                "the bottom of the formation.");
    }

    /// <summary>The linear-flow amplitude 2/(pi sqrt(pi)).</summary>
    internal static readonly double LinearFlowAmplitude = 2.0 / (Math.PI * Math.Sqrt(Math.PI));

    /// <summary>The log dimensionless-rate samples for <paramref name="skinFactor"/> at the stem
    /// times, or null where the skin is at or below the band's lower edge or a sample cannot be
    /// represented.</summary>
    internal double[] BuildLogQd(double skinFactor)
    {
        // Skins at or below -MinImpedance are refused before any inversion runs.
        if (skinFactor <= -_minImpedance) return null;
        _skin = skinFactor;
        var values = new double[_td.Length];
        for (int i = 0; i < _td.Length; i++)
        {
            // The rate is inverted in tDL, while values stay aligned with _td by index.
            var rate = TryRate(_tdL[i]);
            if (rate is null) return null;
            values[i] = Math.Log(rate.Value);
        }
        return values;
    }

    /// <summary>The inversion abscissae the Stehfest inversion visits per time sample, in order.</summary>
    private static double[] RecordAbscissae(double[] tdL)
    {
        var recorded = new List<double>(tdL.Length * StehfestTermCount);
        Func<double, double> probe = s => { recorded.Add(s); return 0.0; };
        foreach (double t in tdL)
            Stehfest.Inverse(probe, t, StehfestTermCount);
        return recorded.ToArray();
    }

    private double ComputeMinImpedance(double[] abscissae)
    {
        double min = double.PositiveInfinity;
        foreach (double s in abscissae)
        {
            double im = HorizontalWellModel.SandfaceImpedance(s, _hD, _zwD, _rwD);
            if (double.IsFinite(im) && im < min) min = im;
        }
        return min;
    }

    private double? TryRate(double tdL)
    {
        // Reset per sample: Kernel only ever clears the flag.
        _representable = true;
        var r = Stehfest.Inverse(_kernel, tdL, StehfestTermCount);
        if (!_representable || !double.IsFinite(r) || !(r > 0)) return null;
        return r;
    }

    private double Kernel(double s)
    {
        // This uses _cdL, the storage rescaled to the tDL basis.
        var pressure = HorizontalWellModel.PwdInLaplaceSpace(s, _cdL, _skin, _hD, _zwD, _rwD);

        if (!RatePressureEquivalence.TryRateLaplaceAllowingDegeneratePressure(
                pressure, s, out var outcome))
        {
            _representable = false;
            return 0;
        }
        return outcome;
    }
}
