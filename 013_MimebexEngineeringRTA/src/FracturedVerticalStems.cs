using Mimebex.Engineering.PTA.FracturedVertical;
using Mimebex.Numerics.Laplace;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// The fractured-vertical rate-time stems, built once per curve and then only re-read.
/// </summary>
internal sealed class FracturedVerticalStems
{
    /// <summary>The stem's lower edge in fracture half-length dimensionless time.</summary>
    internal const double StemTdXfMin = 1e-4;

    /// <summary>The stem's upper edge in fracture half-length dimensionless time.</summary>
    internal const double StemTdXfMax = 1e8;

    /// <summary>The stem's Laplace inversion Stehfest term count.</summary>
    internal const int StehfestTermCount = 8;

    /// <summary>Gamma(3/4).</summary>
    internal const double GammaThreeQuarters = 1.2254167024651776;

    /// <summary>The bilinear (fourth-root) stem's amplitude sqrt(2 F<sub>CD</sub>) / (Gamma(3/4) pi).</summary>
    internal static double BilinearFlowAmplitude(double fcd)
    {
        FracturedVerticalParameters.ValidateFcd(fcd);
        // Example: fcd = 10 gives sqrt(20) / (1.2254 · π), about 4.472 / 3.850 ≈ 1.162.
        return Math.Sqrt(2.0 * fcd) / (GammaThreeQuarters * Math.PI);
    }

    /// <summary>The linear (1/2-slope) stem's amplitude 2/(pi sqrt(pi)).</summary>
    internal static readonly double LinearFlowAmplitude = 2.0 / (Math.PI * Math.Sqrt(Math.PI));

    /// <summary>ln(4) - γ (Euler's constant).</summary>
    internal const double JacobLohmanConstant = 0.8090786962183577;

    private readonly double _cdXf;
    private readonly double _xfD;
    private readonly double _xfD2;
    private readonly double[] _tdXf;
    private readonly double[] _td;
    private readonly double[] _logTd;
    private readonly double[] _abscissae;
    private readonly double _minImpedance;
    private readonly FracturedVerticalKind _kind;
    private readonly double? _fcd;

    /// <summary>The skin of the build in flight, set by <see cref="BuildLogQd"/>.</summary>
    private double _skin;

    /// <summary>The inverse transform's Laplace-domain function, cached once rather than allocated
    /// per inversion.</summary>
    private readonly Func<double, double> _kernel;

    /// <summary>Cleared by <see cref="Kernel"/> when an abscissa cannot be represented.</summary>
    private bool _representable = true;

    /// <param name="kind">Model selection. The finite-conductivity variant also needs
    /// <paramref name="fcd"/>.</param>
    /// <param name="fcd">FCD = kf wf / (k xf) on a finite-conductivity fracture; invalid for the
    /// other kinds.</param>
    internal FracturedVerticalStems(FracturedVerticalKind kind, double cd,
        double fractureHalfLengthFt, double wellboreRadiusFt, double? fcd = null)
    {
        // Validation comes first, so nothing is computed from a kind and fcd pair that does not
        // fit.
        _fcd = ValidateKindAndFcd(kind, fcd);
        _kind = kind;

        _xfD = FracturedVerticalParameters.DimensionlessHalfLength(fractureHalfLengthFt, wellboreRadiusFt);
        _xfD2 = _xfD * _xfD;

        // Storage is rescaled to the half-length basis the inversion runs in, matching td = tdXf ·
        // xfD². Example: xfD = 200 gives xfD² = 40000, so cd = 1000 becomes cdXf = 0.025 and tdXf
        // = 1 maps to tD = 40000.
        _cdXf = cd / _xfD2;

        // 64 samples log-evenly spaced across the stem's half-length time span.
        _tdXf = new double[64];
        _td = new double[64];
        _logTd = new double[64];
        // All 64 samples are kept and no upper bound on tD applies, so tdXf = 1e8 with xfD = 200
        // becomes tD = 4e12. Each step multiplies tdXf by exp(ln(1e12) / 63), about 1.55.
        double logLow = Math.Log(StemTdXfMin), spacing = (Math.Log(StemTdXfMax) - logLow) / 63;
        for (int i = 0; i < _tdXf.Length; i++)
        {
            double tdXf = Math.Exp(logLow + i * spacing);
            _tdXf[i] = tdXf;
            _td[i] = tdXf * _xfD2;
            _logTd[i] = Math.Log(_td[i]);
        }

        // Probe the impedance along the same inversion abscissae the build replays.
        _abscissae = RecordAbscissae(_tdXf);
        _minImpedance = ComputeMinImpedance(_abscissae);

        _kernel = Kernel;
    }

    /// <summary>The dimensionless fracture half-length x<sub>fD</sub> = x<sub>f</sub> / r<sub>w</sub>
    /// the stem was built for.</summary>
    internal double XfD => _xfD;

    /// <summary>The log samples of the wellbore-radius dimensionless times.</summary>
    internal double[] LogTd => _logTd;

    /// <summary>The stem's wellbore-radius dimensionless times t<sub>D</sub> = t<sub>Dxf</sub> x<sub>fD</sub><sup>2</sup>.</summary>
    internal double[] Td => _td;

    /// <summary>The stem's fracture half-length dimensionless times (64 log-evenly spaced between
    /// 1e-4 and 1e8).</summary>
    internal double[] TdXf => _tdXf;

    internal double MinImpedance => _minImpedance;

    /// <summary>The lower edge of the constant-skin band (-<see cref="MinImpedance"/>).</summary>
    internal double SkinBandLowerBound => -_minImpedance;

    /// <summary>The fracture's pseudo-skin -ln(r<sub>w</sub>'/x<sub>f</sub> * x<sub>fD</sub>).</summary>
    internal static double PseudoSkin(FracturedVerticalKind kind, double fractureHalfLengthD, double? fcd = null)
    {
        // Example: InfiniteConductivity with fractureHalfLengthD = 200 gives -ln(0.5 · 200) = -ln(100) ≈
        // -4.61. For FiniteConductivity, ValidateKindAndFcd either throws or returns a value, so
        // the null-forgiving access holds. Every other kind takes the default arm.
        double skinPerXf = kind switch
        {
            FracturedVerticalKind.InfiniteConductivity => 0.5,
            FracturedVerticalKind.FiniteConductivity => FracturedVerticalParameters.EquivalentWellboreRadiusOverXf(ValidateKindAndFcd(kind, fcd)!.Value),
            _ => 0.36787944117144233,
        };

        // fractureHalfLengthD is not checked here: zero gives +infinity and a negative value gives
        // NaN.
        return -Math.Log(skinPerXf * fractureHalfLengthD);
    }

    internal static double? ValidateKindAndFcd(FracturedVerticalKind kind, double? fcd)
    {
        // ValidateKind runs first, so an unknown kind is reported before any complaint about fcd.
        FracturedVerticalParameters.ValidateKind(kind);
        if (kind == FracturedVerticalKind.FiniteConductivity)
        {
            // FiniteConductivity requires fcd; every other kind requires it to be absent, which is
            // checked below.
            if (fcd is null)
                throw new ArgumentOutOfRangeException(nameof(kind), kind,
                    "The finite-conductivity fractured stem needs FCD = kf wf / (k xf). Use the overload " +
                    "that takes F_CD: the same method with a trailing double fcd parameter.");
            FracturedVerticalParameters.ValidateFcd(fcd.Value);
            return fcd.Value;
        }
        if (fcd.HasValue)
            throw new ArgumentException("FCD is only used with FiniteConductivity.", nameof(fcd));
        return null;
    }

    /// <summary>The log dimensionless-rate samples for <paramref name="skinFactor"/> at the stem
    /// times, or null where the skin is at or below the band's lower edge or a sample cannot be
    /// represented.</summary>
    internal double[] BuildLogQd(double skinFactor)
    {
        if (skinFactor <= -_minImpedance) return null;
        _skin = skinFactor;
        var values = new double[_td.Length];
        for (int i = 0; i < _td.Length; i++)
        {
            // The rate is inverted in half-length time, while values stay aligned with _td by
            // index.
            var rate = TryRate(_tdXf[i]);
            if (rate is null) return null;
            values[i] = Math.Log(rate.Value);
        }
        return values;
    }

    /// <summary>The inversion abscissae the Stehfest inversion visits per time sample, in order.</summary>
    private static double[] RecordAbscissae(double[] tdXf)
    {
        var recorded = new List<double>(tdXf.Length * StehfestTermCount);
        Func<double, double> probe = s => { recorded.Add(s); return 0.0; };
        foreach (double t in tdXf)
            Stehfest.Inverse(probe, t, StehfestTermCount);
        return recorded.ToArray();
    }

    private double ComputeMinImpedance(double[] abscissae)
    {
        double min = double.PositiveInfinity;
        foreach (double s in abscissae)
        {
            // Storage and skin are both zero in the probe, so MinImpedance depends only on kind,
            // fcd and the tdXf grid.
            double im = FracturedVerticalModel.PwdInLaplaceSpace(s, 0.0, 0.0, _kind, _fcd);
            double re = s * im;
            if (double.IsFinite(re) && re < min) min = re;
        }
        return min;
    }

    private double? TryRate(double tdXf)
    {
        // A sample the kernel could not represent, or a rate that is not finite and positive,
        // is "no sample here".
        _representable = true;
        // Reset per sample: Kernel only ever clears the flag.
        var r = Stehfest.Inverse(_kernel, tdXf, StehfestTermCount);
        if (!_representable || !double.IsFinite(r) || !(r > 0)) return null;
        return r;
    }

    private double Kernel(double s)
    {
        // This uses the rescaled storage _cdXf to match the half-length abscissae.
        var pressure = FracturedVerticalModel.PwdInLaplaceSpace(s, _cdXf, _skin, _kind, _fcd);

        if (!RatePressureEquivalence.TryRateLaplaceAllowingDegeneratePressure(
                pressure, s, out var outcome))
        {
            // Returning 0 lets the inversion finish its sum; the cleared flag rejects the sample.
            _representable = false;
            return 0;
        }
        return outcome;
    }
}
