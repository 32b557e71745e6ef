using Mimebex.Engineering.PTA;
using Mimebex.Engineering.PTA.Boundaries;
using Mimebex.Numerics.Laplace;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// Rate stems of a well in a closed circular reservoir, evaluated on a fixed
/// log-spaced grid of dimensionless times for a chosen skin factor.
/// </summary>
/// <remarks>
/// <para>
/// The rate is required strictly positive at every node: zero rate carries no
/// information about the skin-factor change.
/// </para>
/// </remarks>
internal sealed class ClosedCircleStems
{
    internal const double WindowRatioMin = 0.01;
    internal const double WindowPssTimes = 6;
    internal const double MinimumOuterRadius = 3;
    private readonly double _cd, _reD;
    private readonly double[] _td, _logTd, _abscissae;
    private readonly double _minImpedance;
    private double _skin;
    private int _index;
    private readonly Func<double, double> _kernel;

    /// <summary>
    /// Pseudo-steady-state dimensionless time, 0.5(reD² − 1)(ln reD − 0.75). For reD = 10 this is
    /// 0.5·99·1.5526 ≈ 76.9.
    /// </summary>
    internal static double PssTime(double reD)
        => 0.5 * (reD * reD - 1) * (Math.Log(reD) - 0.75);
    private bool _representable = true;

    internal ClosedCircleStems(double cd, double reD)
    {
        ClosedCircleBoundary.ValidateReD(reD);
        // The negated comparison makes NaN fail as well. At the minimum reD = 3, the time window
        // runs from 0.09 to about 8.37.
        if (!(reD >= MinimumOuterRadius) || !double.IsFinite(reD))
            throw new ArgumentOutOfRangeException(nameof(reD), reD,
                $"The dimensionless outer radius of the closed-circle stem must be at least {MinimumOuterRadius}.");
        _cd = cd; _reD = reD;
        // Log-spaced transient times from a fraction of reD² to several
        // pseudo-steady-state times.
        _td = new double[64];
        _logTd = new double[64];
        double logLower = Math.Log(reD * reD * WindowRatioMin);
        double logUpper = Math.Log(WindowPssTimes * PssTime(reD));
        // The grid has 64 nodes over 63 equal log steps. For reD = 10 it runs from 1 to about 461,
        // a step of about 0.097 in ln td.
        double step = (logUpper - logLower) / 63;
        for (int i = 0; i < _td.Length; i++)
        {
            double td = Math.Exp(logLower + i * step);
            _td[i] = td;
            _logTd[i] = Math.Log(td);
        }

        // Holds 14 abscissae per grid time, in grid order. Kernel reads them through a running
        // index, so rates must be inverted in grid order, starting from index 0, with the same
        // term count of 14.
        _abscissae = RecordAbscissae(_td);
        _minImpedance = ComputeMinImpedance(_abscissae);
        // The delegate is created once, so each inversion reuses it instead of allocating a new
        // one.
        _kernel = Kernel;
    }

    internal double[] LogTd => _logTd;
    internal double[] Td => _td;

    /// <summary>
    /// The least possible impedance over all transient times; a skin factor at
    /// or below its negative vanishes the rate impedance at some time.
    /// </summary>
    internal double MinImpedance => _minImpedance;

    /// <summary>
    /// The lower bound of the stem's valid skin-factor band.
    /// </summary>
    internal double SkinBandLowerBound => -_minImpedance;

    /// <summary>
    /// The stem's log rate at the grid times for a skin factor, or null when
    /// the skin lies outside the valid impedance band or the stem is not
    /// representable at some time.
    /// </summary>
    internal double[] BuildLogQd(double skinFactor)
    {
        // This check runs before any state changes. If every recorded impedance was non-finite,
        // the bound is negative infinity and every skin passes.
        if (skinFactor <= -_minImpedance) return null;
        _skin = skinFactor;
        // Skin, index and the representable flag are per-build state on this instance, so builds
        // on one instance must not overlap. An early null return leaves the index mid-grid, and
        // the next build resets it.
        _index = 0;
        var logQd = new double[_td.Length];
        for (int i = 0; i < _td.Length; i++)
        {
            var q = TryRate(_td[i]);
            if (q is null) return null;
            logQd[i] = Math.Log(q.Value);
        }
        return logQd;
    }

    /// <summary>
    /// The Laplace abscissae Stehfest uses at the grid times — recorded once at
    /// configuration, so per-call evaluation is by index alone.
    /// </summary>
    private static double[] RecordAbscissae(double[] td)
    {
        var recorded = new List<double>(td.Length * 14);
        Func<double, double> recorder = s => { recorded.Add(s); return 0; };
        foreach (var t in td) Stehfest.Inverse(recorder, t, 14);
        return recorded.ToArray();
    }

    /// <summary>
    /// The least impedance sᵢ·wd(sᵢ, cd = 0, skin = 0, reD) over every recorded
    /// abscissa.
    /// </summary>
    private double ComputeMinImpedance(double[] abscissae)
    {
        double min = double.PositiveInfinity;
        foreach (var s in abscissae)
        {
            double pwd = ClosedCircleBoundary.PwdInLaplaceSpace(s, 0, 0, _reD);
            double z = s * pwd;
            if (double.IsFinite(z) && z < min) min = z;
        }
        return min;
    }

    /// <summary>
    /// The stem rate at one transient time, inverted from the abscissae
    /// recorded at construction; null when the rate is not representable,
    /// not finite or not positive at this time.
    /// </summary>
    private double? TryRate(double td)
    {
        _representable = true;
        double rate = Stehfest.Inverse(_kernel, td, 14);
        return _representable && double.IsFinite(rate) && rate > 0 ? rate : null;
    }

    private double Kernel(double s)
    {
        var abscissa = _abscissae[_index++];
        if (!RatePressureEquivalence.TryRateLaplaceAllowingDegeneratePressure(
            ClosedCircleBoundary.PwdInLaplaceSpace(abscissa, _cd, _skin, _reD),
            abscissa, out var rate))
        {
            // Returning 0 lets the Stehfest sum finish and keeps the index aligned. The cleared
            // flag then makes the whole rate null.
            _representable = false;
            return 0;
        }
        return rate;
    }
}
