using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.DualPorosity;
using Mimebex.Numerics.Laplace;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// The dual-porosity rate-time stems, built once per curve and then only re-read. The stem's time
/// window follows from the storativity ratio omega and the interporosity flow coefficient lambda;
/// the kind and matrix geometry matter only inside the kernel.
/// </summary>
internal sealed class DualPorosityStems
{
    /// <summary>Stehfest terms per time sample.</summary>
    internal const int StehfestTermCount = 14;

    /// <summary>The shortest dimensionless time a stem sample is evaluated at, as a multiple of
    /// omega / lambda.</summary>
    internal const double WindowEarlyFactor = 0.0001;

    /// <summary>The longest dimensionless time a stem sample is evaluated at, as a multiple of
    /// (1 - omega) / lambda.</summary>
    internal const double WindowLateFactor = 300;

    /// <summary>The early (true transient) band's upper edge as a multiple of omega / lambda.</summary>
    internal const double EarlyRegimeFactor = 0.001;

    /// <summary>The transition's lower edge as a multiple of omega / lambda.</summary>
    internal const double TransitionStartFactor = 0.1;

    /// <summary>The transition's upper edge as a multiple of (1 - omega) / lambda: the late
    /// (pseudosteady) band begins here.</summary>
    internal const double TransitionEndFactor = 3;

    /// <summary>The largest dimensionless time kept on the stem grid.</summary>
    internal const double TimeBoundMax = 1e15;

    /// <summary>
    /// BuildLogQd and TryRate write _skin and _representable, and Kernel reads them back, so one
    /// instance must run one build at a time. Every other field is fixed by the constructor.
    /// </summary>
    private readonly double _cd;
    private readonly double _omega;
    private readonly double _lambda;
    private readonly DualPorosityKind _kind;
    private readonly DualPorosityMatrixGeometry _geometry;
    private readonly double[] _td;
    private readonly double[] _logTd;
    private readonly double[] _abscissae;
    private readonly double _minImpedance;
    private double _skin;

    /// <summary>The inverse transform's Laplace-domain function, cached once rather than allocated
    /// per inversion.</summary>
    private readonly Func<double, double> _kernel;

    /// <summary>Cleared by <see cref="Kernel"/> when an abscissa cannot be represented.</summary>
    private bool _representable = true;

    internal DualPorosityStems(double cd, double omega, double lambda,
        DualPorosityKind kind, DualPorosityMatrixGeometry geometry)
    {
        ValidateShippedFamily(kind, geometry);
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        DualPorosityParameters.ValidateOmega(omega);
        DualPorosityParameters.ValidateLambda(lambda);

        _cd = cd;
        _omega = omega;
        _lambda = lambda;
        _kind = kind;
        _geometry = geometry;

        // Example: omega = 0.1 and lambda = 1e-6 give lowerTd = 1e-4 · 0.1 / 1e-6 = 10 and upperTd
        // = 300 · 0.9 / 1e-6 = 2.7e8.
        double lowerTd = WindowEarlyFactor * omega / lambda;
        double upperTd = WindowLateFactor * (1 - omega) / lambda;
        // The negated comparisons make NaN edges fail as well. The window is also empty when omega
        // is so close to 1 that 300 (1 - omega) no longer exceeds 1e-4 omega.
        if (!(lowerTd > 0) || !(upperTd > lowerTd))
            throw new ArgumentOutOfRangeException(nameof(lambda), lambda,
                "The dual-porosity stem's window is empty for this storativity ratio and interporosity " +
                "flow coefficient: the published transition times 0.1 omega / lambda and 3 (1 - omega) / " +
                "lambda do not span a window the public surface can publish. Pass a lambda the " +
                "transition fits in.");

        // 64 samples log-evenly spaced across (lowerTd, upperTd).
        _td = new double[64];
        _logTd = new double[64];
        // Dividing by 63 puts sample 0 on lowerTd and sample 63 on upperTd. With the example
        // window, each step multiplies td by exp(ln(2.7e7) / 63), about 1.31.
        double logLow = Math.Log(lowerTd), spacing = (Math.Log(upperTd) - logLow) / 63;
        for (int i = 0; i < _td.Length; i++)
        {
            double td = Math.Exp(logLow + i * spacing);
            _td[i] = td;
            // The log is taken from the stored td, so LogTd and Td agree to rounding.
            _logTd[i] = Math.Log(td);
        }

        // The grid then runs only to the last sample not above TimeBoundMax.
        int inAbscissaRange = 0;
        // The grid rises monotonically, so the first sample above TimeBoundMax ends it. If lowerTd
        // already exceeds the bound, the grid is empty and BuildLogQd returns an empty array, not
        // null.
        while (inAbscissaRange < _td.Length && _td[inAbscissaRange] <= TimeBoundMax)
            inAbscissaRange++;
        Array.Resize(ref _td, inAbscissaRange);
        Array.Resize(ref _logTd, inAbscissaRange);

        // Probe the impedance along the same inversion abscissae the build replays:
        // a skin whose sum would touch zero there is not representable.
        _abscissae = RecordAbscissae(_td);
        // This must follow the truncation so that only kept samples are probed. With no finite
        // value the minimum stays +infinity, and every finite skin passes the band check.
        _minImpedance = ComputeMinImpedance(_abscissae);

        _kernel = Kernel;
    }

    internal double[] LogTd => _logTd;
    internal double[] Td => _td;
    internal double Omega => _omega;
    internal double Lambda => _lambda;
    internal DualPorosityKind Kind => _kind;
    internal DualPorosityMatrixGeometry Geometry => _geometry;

    /// <summary>The transition's lower edge, <see cref="TransitionStartFactor"/> * omega / lambda,
    /// in dimensionless time.</summary>
    internal double TransitionStartTd => TransitionStartFactor * _omega / _lambda;

    /// <summary>The transition's upper edge, 3 * (1 - omega) / lambda, in dimensionless time.</summary>
    internal double TransitionEndTd => TransitionEndFactor * (1 - _omega) / _lambda;

    /// <summary>The early (true transient) regime's upper edge,
    /// <see cref="EarlyRegimeFactor"/> * omega / lambda.</summary>
    internal double EarlyRegimeMaxTd => EarlyRegimeFactor * _omega / _lambda;

    /// <summary>The late (pseudosteady) regime's first value (<see cref="TransitionEndTd"/>).</summary>
    internal double LateRegimeMinTd => TransitionEndTd;

    internal double MinImpedance => _minImpedance;

    /// <summary>The lower edge of the constant-skin band (-<see cref="MinImpedance"/>).</summary>
    internal double SkinBandLowerBound => -_minImpedance;

    internal static void ValidateShippedFamily(DualPorosityKind kind, DualPorosityMatrixGeometry geometry)
        => DualPorosityParameters.ValidateGeometry(kind, geometry);

    /// <summary>The log dimensionless-rate samples for <paramref name="skinFactor"/> at the stem
    /// times, or null where the skin is at or below the band's lower edge or a sample cannot be
    /// represented.</summary>
    internal double[] BuildLogQd(double skinFactor)
    {
        // The band edge is the negated minimum of s · p̄wD at zero skin over every abscissa the
        // build will visit, so a skin at or below it is refused before any inversion runs.
        if (skinFactor <= -_minImpedance) return null;
        // Kernel reads _skin, so it must be set before the first TryRate.
        _skin = skinFactor;
        var values = new double[_td.Length];
        for (int i = 0; i < _td.Length; i++)
        {
            var rate = TryRate(_td[i]);
            // One unrepresentable sample discards the whole curve; no partial array is returned.
            if (rate is null) return null;
            values[i] = Math.Log(rate.Value);
        }
        return values;
    }

    /// <summary>The inversion abscissae the Stehfest inversion visits per time sample, in order.</summary>
    private static double[] RecordAbscissae(double[] td)
    {
        var recorded = new List<double>(td.Length * StehfestTermCount);
        // The probe returns 0, so the inversion only records where it would evaluate. The build
        // relies on Stehfest.Inverse visiting the same abscissae for the same time and term count.
        Func<double, double> probe = s => { recorded.Add(s); return 0.0; };
        foreach (double t in td)
            Stehfest.Inverse(probe, t, StehfestTermCount);
        return recorded.ToArray();
    }

    private double ComputeMinImpedance(double[] abscissae)
    {
        double min = double.PositiveInfinity;
        foreach (double s in abscissae)
        {
            // The probe uses zero skin with the stem's own cd.
            double im = DualPorosityModel.PwdInLaplaceSpace(s, _cd, 0.0, _omega, _lambda, _kind, _geometry);
            double re = s * im;
            // Non-finite products are left out of the minimum instead of failing construction.
            if (double.IsFinite(re) && re < min) min = re;
        }
        return min;
    }

    private double? TryRate(double td)
    {
        // A sample the kernel could not represent, or a rate that is not finite and positive,
        // is "no sample here".
        _representable = true;
        // Reset per sample: Kernel only ever clears the flag, so one bad abscissa would otherwise
        // reject every later sample and build.
        var rate = Stehfest.Inverse(_kernel, td, StehfestTermCount);
        // !(rate > 0) also rejects zero, which Math.Log in BuildLogQd would turn into negative
        // infinity.
        if (!_representable || !double.IsFinite(rate) || !(rate > 0)) return null;
        return rate;
    }

    private double Kernel(double s)
    {
        var pressure = DualPorosityModel.PwdInLaplaceSpace(
            s, _cd, _skin, _omega, _lambda, _kind, _geometry);

        if (!RatePressureEquivalence.TryRateLaplaceAllowingDegeneratePressure(
                pressure, s, out var outcome))
        {
            // Returning 0 lets the inversion finish its sum; the cleared flag is what rejects the
            // sample.
            _representable = false;
            return 0;
        }
        return outcome;
    }
}
