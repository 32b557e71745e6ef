/*
 * Computes the wellbore pressure drop of a horizontal well for pressure-transient analysis by
 * building its dimensionless pressure in Laplace space and inverting it numerically. PressureDrop
 * scales time and storage by 1/LD², InvertWellbore runs a Stehfest inversion of PwdInLaplaceSpace,
 * and a closed-rectangle image term is added in the time domain when a box is configured. The
 * Laplace-space impedance comes from splitting the well into equal segments and summing, for each
 * segment, a series of vertical cosine modes whose terms are K0 line integrals. The resulting
 * Toeplitz system is then solved for the common wellbore pressure. Two Gauss–Legendre tables are
 * built once in static fields and shared by every integrator. The numeric helpers are static and
 * keep no state between calls, while an instance holds only the validated well geometry.
 */
using System;
using MathNet.Numerics;
using MathNet.Numerics.Integration;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Boundaries;
using Mimebex.Engineering.PTA.FracturedVertical;
using Mimebex.Engineering.PTA.Models;
using Mimebex.Numerics.Laplace;

namespace Mimebex.Engineering.PTA.HorizontalWell;

/// <summary>
/// An instance is immutable: every field is set in a constructor after validation, so its kind and
/// its closed box always agree.
/// </summary>
public sealed class HorizontalWellModel : PtaModelBase
{
    public const int StehfestTermCount = 10;
    /// <summary>
    /// Second Stehfest attempt, used when the 10-term result is non-finite or negative.
    /// </summary>
    private const int StehfestFallbackTermCount = 8;
    /// <summary>
    /// The 48-point rule is stored as 24 nodes; the integrators evaluate each stored node at +a and
    /// −a, so the pairs cover the full rule.
    /// </summary>
    private const int QuadratureOrder = 48;
    private const int QuadraturePairs = QuadratureOrder / 2;
    /// <summary>
    /// K0 arguments at or above 26 are treated as zero throughout; every early exit and mode
    /// cut-off compares λ·ρ against this value.
    /// </summary>
    private const double K0Saturation = 26.0;
    /// <summary>
    /// Upper limit on the asinh range u of the graded mapping; beyond it the graded builders return
    /// false and the plain Gauss–Legendre route is used.
    /// </summary>
    private const double GradedRangeLimit = 100.0;
    /// <summary>
    /// Cap on vertical modes: it bounds the loop in SegmentInfluence and the clamps in
    /// SplitModeIndex and FourierTermBound.
    /// </summary>
    private const int MaxFourierTerms = 40000;
    /// <summary>
    /// Extra K0 argument added to K0Saturation when choosing the split mode, so the closed-form
    /// tail starts only where λ times the distance to the nearer well end is at least 56.
    /// </summary>
    private const double ClosedFormMargin = 30.0;
    /// <summary>
    /// Hard stop for the correction loop in ClosedFormModeTail.
    /// </summary>
    private const int MaxDifferenceTerms = 200000;
    /// <summary>
    /// Relative stop: a correction term ends the loop once it is below 1e-15 of the accumulated
    /// magnitude.
    /// </summary>
    private const double DifferenceTolerance = 1e-15;
    /// <summary>
    /// Threshold on s·hD² for UsesEarlyRadialImage; e.g. hD = 0.5 switches at s ≥ 160000.
    /// </summary>
    private const double ImageSwitch = 40000.0;

    /// <summary>
    /// Built once per type and read by every integrator; the arrays are shared, so writing into
    /// them would change every later result.
    /// </summary>
    private static readonly (double[] abscissas, double[] weights) Quadrature = ReadQuadrature(QuadratureOrder);
    /// <summary>
    /// 32-point rule for the graded mapping, stored as 16 nodes in the same way as the 48-point
    /// rule.
    /// </summary>
    private const int GradedOrder = 32;
    private const int GradedPairs = GradedOrder / 2;
    private static readonly (double[] abscissas, double[] weights) GradedQuadrature = ReadQuadrature(GradedOrder);

    private readonly HorizontalWellKind _kind;
    private readonly double _lw;
    private readonly double _zw;
    /// <summary>
    /// Half of L_w; every dimensionless length below (LD, HD, ZwD and rwD in PressureDrop) is
    /// scaled by it.
    /// </summary>
    private readonly double _halfLength;
    /// <summary>
    /// Non-null exactly when _kind is FiniteReservoir; PressureDrop adds the box image term only
    /// then.
    /// </summary>
    private readonly ClosedRectangleGeometry? _closedRectangle;
    /// <summary>
    /// Segment count of the uniform-pressure solve; the influence table holds 128 values and the
    /// linear system is 129 × 129, both allocated on the stack.
    /// </summary>
    private const int UniformPressureSegments = 128;
    /// <summary>Beyond this dimensionless distance, a mode's Fourier tail is replaced by its exact closed form.</summary>
    private const double UniformPressureTailSwitch = 20.0;

    /// <param name="lw">Wellbore length L_w (model length units).</param>
    /// <param name="zw">Well standoff z_w from the bottom boundary (model length units).</param>
    public HorizontalWellModel(Fluid fluid, Well well, Reservoir reservoir, double lw, double zw)
        : base(fluid, well, reservoir)
    {
        // Geometry is rejected before any field is set, so an invalid model is never constructed.
        HorizontalWellParameters.ValidateGeometry(lw, zw, reservoir.H, well.Rw);
        _kind = HorizontalWellKind.InfiniteReservoir;
        _lw = lw;
        _zw = zw;
        _halfLength = HorizontalWellParameters.HalfLength(lw);
        _closedRectangle = null;
    }

    public HorizontalWellModel(
        Fluid fluid,
        Well well,
        Reservoir reservoir,
        double lw,
        double zw,
        ClosedRectangleGeometry closedRectangle)
        : base(fluid, well, reservoir)
    {
        // Null is rejected before the radius comparison reads Rw.
        ArgumentNullException.ThrowIfNull(closedRectangle);

        HorizontalWellParameters.ValidateGeometry(lw, zw, reservoir.H, well.Rw);
        // Absolute tolerance of 1e-12 in model length units; e.g. 0.35 against 0.35 + 1e-13
        // passes, while 0.35 against 0.3501 throws.
        if (Math.Abs(closedRectangle.Rw - well.Rw) > 1e-12)
        {
            throw new ArgumentException(
                "Closed-rectangle geometry r_w must match the well r_w.",
                nameof(closedRectangle));
        }

        // Runs after the radius check, so an r_w mismatch is reported before a fit problem.
        HorizontalWellParameters.ValidateBoxFit(lw, closedRectangle);

        _kind = HorizontalWellKind.FiniteReservoir;
        _lw = lw;
        _zw = zw;
        _halfLength = HorizontalWellParameters.HalfLength(lw);
        _closedRectangle = closedRectangle;
    }

    /// <summary>
    /// Arguments are evaluated left to right, so the null check on parameters throws before
    /// parameters.Kind and parameters.ClosedRectangle are read.
    /// </summary>
    public HorizontalWellModel(
        Fluid fluid,
        Well well,
        Reservoir reservoir,
        HorizontalWellParameters parameters)
        : this(
            fluid,
            well,
            reservoir,
            parameters ?? throw new ArgumentNullException(nameof(parameters)),
            parameters.Kind,
            parameters.ClosedRectangle)
    {
    }

    // Validate kind + geometry before allocating, so a mismatched kind/boundary can't create a model.
    private HorizontalWellModel(
        Fluid fluid,
        Well well,
        Reservoir reservoir,
        HorizontalWellParameters parameters,
        HorizontalWellKind kind,
        ClosedRectangleGeometry? closedRectangle)
        : this(fluid, well, reservoir, parameters.Lw, parameters.Zw, kind, closedRectangle)
    {
    }

    /// <summary>
    /// Common validation path: kind first, then geometry, then the box rule. FiniteReservoir needs
    /// a box whose r_w matches the well and fits the well length; any other kind must pass null.
    /// </summary>
    private HorizontalWellModel(
        Fluid fluid,
        Well well,
        Reservoir reservoir,
        double lw,
        double zw,
        HorizontalWellKind kind,
        ClosedRectangleGeometry? closedRectangle)
        : base(fluid, well, reservoir)
    {
        HorizontalWellParameters.ValidateKind(kind);
        HorizontalWellParameters.ValidateGeometry(lw, zw, reservoir.H, well.Rw);
        if (kind == HorizontalWellKind.FiniteReservoir)
        {
            ArgumentNullException.ThrowIfNull(closedRectangle);
            if (Math.Abs(closedRectangle.Rw - well.Rw) > 1e-12)
            {
                throw new ArgumentException(
                    "Closed-rectangle geometry r_w must match the well r_w.",
                    nameof(closedRectangle));
            }
            HorizontalWellParameters.ValidateBoxFit(lw, closedRectangle);
            _closedRectangle = closedRectangle;
        }
        else
        {
            if (closedRectangle is not null)
            {
                throw new ArgumentException(
                    "Closed-rectangle geometry is only used with FiniteReservoir.",
                    nameof(closedRectangle));
            }
            _closedRectangle = null;
        }

        _kind = kind;
        _lw = lw;
        _zw = zw;
        _halfLength = HorizontalWellParameters.HalfLength(lw);
    }

    public string Name => HorizontalWellCatalog.NameOf(_kind);
    public HorizontalWellKind Kind => _kind;
    public double Lw => _lw;
    public double Zw => _zw;
    public double HalfLength => _halfLength;
    /// <summary>
    /// Half-length over wellbore radius; e.g. L_w = 1000 and r_w = 0.5 give halfLength 500 and LD
    /// 1000.
    /// </summary>
    public double LD => _halfLength / Well.Rw;
    /// <summary>
    /// Thickness over half-length; PwdInLaplaceSpace requires 0 &lt; zwD &lt; hD.
    /// </summary>
    public double HD => Reservoir.H / _halfLength;
    public double ZwD => _zw / _halfLength;
    public ClosedRectangleGeometry? ClosedRectangle => _closedRectangle;

    /// <summary>
    /// Converts hours to tDL, inverts with rwD = r_w/halfLength (which is 1/LD), adds the box image
    /// pressure, then scales the result to a pressure drop for rate q.
    /// </summary>
    public override double PressureDrop(double time, double q)
    {
        ValidateProperties();
        TimeBounds.Hours.Validate(time, nameof(time));
        // Zero time short-circuits to zero drop and skips the inversion entirely.
        if (time == 0) return 0;

        double tDL = TdL(time);
        double pwd = InvertWellbore(tDL, CdL(), Well.SkinFactor, HD, ZwD, Well.Rw / _halfLength);
        if (_closedRectangle is not null)
        {
            // The box correction is added after inversion, in the time domain, not to the
            // Laplace-space pressure.
            pwd += FracturedVerticalModel.ClosedRectangleImagePwd(tDL, _halfLength, _closedRectangle);
        }

        return GuardDeltaP(FromDimensionlessPressureDrop(pwd, q), q);
    }

    /// <summary>
    /// Both divide the base dimensionless value by LD²; e.g. LD = 1000 turns Td = 10⁸ into tDL =
    /// 100.
    /// </summary>
    public double TdL(double time) => Td(time) / (LD * LD);
    public double CdL() => Cd() / (LD * LD);

    // Stehfest inversion of the Laplace-space wellbore pressure; retry with 8 terms before falling back to the
    // asymptotics.
    private static double InvertWellbore(double tDL, double cdL, double skinFactor, double hD, double zwD, double rwD)
    {
        // One tuple is passed to both attempts, so the static lambdas capture nothing.
        var parameters = (cdL, skinFactor, hD, zwD, rwD);
        double pwd = Stehfest.Inverse(
            static (s, w) => PwdInLaplaceSpace(s, w.cdL, w.skinFactor, w.hD, w.zwD, w.rwD),
            parameters, tDL, StehfestTermCount);
        // A finite, non-negative result is accepted as it is.
        if (IsPhysicalPwd(pwd)) return pwd;

        pwd = Stehfest.Inverse(
            static (s, w) => PwdInLaplaceSpace(s, w.cdL, w.skinFactor, w.hD, w.zwD, w.rwD),
            parameters, tDL, StehfestFallbackTermCount);
        if (IsPhysicalPwd(pwd)) return pwd;

        // Only the un-modified well has an asymptotic regime; a wellbore-storage or skin model whose inversion fails
        // must return it rather than silently shift to the skin-free asymptote.
        if (cdL == 0.0 && skinFactor == 0.0) return AsymptoticPwd(tDL, hD, rwD);
        return pwd;
    }

    private static bool IsPhysicalPwd(double pwd) => double.IsFinite(pwd) && pwd >= 0.0;

    private static double AsymptoticPwd(double tDL, double hD, double rwD)
    {
        // Early radial flow while tDL/hD² < 0.05, intermediate linear flow while tDL < 0.1, then late
        // infinite-acting radial flow.
        if (tDL / (hD * hD) < 0.05) return HorizontalWellParameters.EarlyRadialPwd(tDL, hD, rwD);
        if (tDL < 0.1) return HorizontalWellParameters.IntermediateLinearPwd(tDL);
        return HorizontalWellParameters.LateIarfPwd(tDL);
    }

    /// <summary>Laplace-space dimensionless wellbore pressure for a horizontal well with wellbore storage and skin.</summary>
    public static double PwdInLaplaceSpace(double s, double cdL, double skinFactor, double hD, double zwD, double rwD)
    {
        PtaDimensionlessBounds.LaplaceS.Validate(s, nameof(s));
        PtaDimensionlessBounds.Storage.Validate(cdL, nameof(cdL));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        HorizontalWellParameters.ValidateKind(HorizontalWellKind.InfiniteReservoir);
        // hD and rwD must be finite and positive; any zwD on or outside the open interval (0, hD)
        // is rejected further down.
        if (hD <= 0 || !double.IsFinite(hD))
        {
            throw new ArgumentOutOfRangeException(
                nameof(hD),
                hD,
                "Dimensionless thickness hD = h/L must be a finite value greater than zero.");
        }

        if (rwD <= 0 || !double.IsFinite(rwD))
        {
            throw new ArgumentOutOfRangeException(
                nameof(rwD),
                rwD,
                "Dimensionless wellbore radius rwD = rw/L must be a finite value greater than zero.");
        }

        if (!double.IsFinite(zwD) || zwD <= 0 || zwD >= hD)
        {
            throw new ArgumentOutOfRangeException(
                nameof(zwD),
                zwD,
                "Dimensionless standoff zwD = zw/L must lie strictly between 0 and hD.");
        }

        // Skin is added to the impedance before storage is applied.
        double zs = SandfaceImpedance(s, hD, zwD, rwD) + skinFactor;
        // Storage enters as zs/(s·(1 + cdL·s·zs)), which is zs/s when cdL = 0; e.g. s = 1, zs = 2
        // and cdL = 0.5 give denom 2 and a result of 1.
        double denom = s * (1.0 + cdL * s * zs);
        // A vanishing or non-finite denominator, or a non-finite impedance, returns 0 for this s,
        // so the inversion sees a zero sample.
        if (Math.Abs(denom) < 1e-30 || double.IsNaN(denom) || double.IsInfinity(denom) || !double.IsFinite(zs))
        {
            return 0;
        }

        return zs / denom;
    }

    /// <summary>Sandface impedance of the uniform-pressure horizontal well.</summary>
    public static double SandfaceImpedance(double s, double hD, double zwD, double rwD)
    {
        PtaDimensionlessBounds.LaplaceS.Validate(s, nameof(s));
        // The uniform-pressure solve is the only impedance route this method takes.
        return UniformPressureImpedance(s, hD, zwD, rwD);
    }

    /// <summary>Vertical-mode series: quadrature up to the split mode, closed-form tail from it on.</summary>
    internal static double VerticalModeSeries(double s, double hD, double zwD, double rwD)
    {
        double sqrtS = Math.Sqrt(s);
        // Non-positive or NaN s gives zero instead of throwing.
        if (sqrtS <= 0.0 || double.IsNaN(sqrtS) || double.IsInfinity(sqrtS)) return 0.0;

        // Modes below the split use quadrature and modes from the split on use the closed form;
        // e.g. hD = 1 and s near 0 give a split of 67.
        int split = SplitModeIndex(s, hD);
        // split − 1 is the last quadrature mode, so no mode is counted twice.
        double value = GradedModeSeries(s, hD, zwD, rwD, split - 1);
        value += ClosedFormModeTail(s, hD, zwD / hD, rwD, split);
        return double.IsNaN(value) || double.IsInfinity(value) ? 0.0 : value;
    }

    /// <summary>Direct truncation through every mode that still resolves on the graded stage, for equivalence tests.</summary>
    internal static double VerticalModeSeriesBruteForce(double s, double hD, double zwD, double rwD)
    {
        double sqrtS = Math.Sqrt(s);
        if (sqrtS <= 0.0 || double.IsNaN(sqrtS) || double.IsInfinity(sqrtS)) return 0.0;
        // Quadrature for every mode up to FourierTermBound, with no closed-form tail.
        return GradedModeSeries(s, hD, zwD, rwD, FourierTermBound(s, hD, rwD));
    }

    /// <summary>First mode handed to the closed-form tail.</summary>
    internal static int SplitModeIndex(double s, double hD)
    {
        const double TargetXD = 0.732;
        double near = NearerEndDistance(TargetXD);
        // xD = 0.732 lies 0.268 from the right end, so g = (26 + 30)/0.268 ≈ 209. The split is the
        // smallest n with λn = √(s + (nπ/hD)²) ≥ g, i.e. n ≥ hD·√(g² − s)/π; for hD = 1 and small
        // s that is ceil(66.5) = 67.
        double g = (K0Saturation + ClosedFormMargin) / near;
        double minSquared = g * g - s;
        // When s alone reaches g², every mode from 1 on goes to the tail.
        if (minSquared <= 0.0) return 1;
        int index = (int)Math.Ceiling(hD * Math.Sqrt(minSquared) / Math.PI);
        // Clamped to 1..40001.
        return Math.Clamp(index, 1, MaxFourierTerms + 1);
    }

    private static double GradedModeSeries(double s, double hD, double zwD, double rwD, int modeLimit)
    {
        const double TargetXD = 0.732;
        double yD = rwD;
        double sqrtS = Math.Sqrt(s);

        Span<double> plus = stackalloc double[QuadraturePairs];
        Span<double> minus = stackalloc double[QuadraturePairs];
        Span<double> rightOuter = stackalloc double[GradedPairs];
        Span<double> rightInner = stackalloc double[GradedPairs];
        Span<double> leftOuter = stackalloc double[GradedPairs];
        Span<double> leftInner = stackalloc double[GradedPairs];

        bool graded = TryBuildGradedRadii(TargetXD, yD, rightOuter, rightInner, leftOuter, leftInner,
            out double minAtMid, out double uRight, out double uLeft);
        // Falls back to the 48-point plain radii when the graded mapping cannot be built.
        if (!graded) minAtMid = BuildLineRadii(TargetXD, yD, plus, minus);

        double sum = graded
            ? 0.5 * IntegrateK0Graded(sqrtS, rightOuter, rightInner, leftOuter, leftInner, minAtMid, uRight, uLeft)
            : 0.5 * IntegrateK0Line(sqrtS, plus, minus, minAtMid);

        double zwOverH = zwD / hD;
        // For a field point inside [−1, 1], MinLineDistance returns yD itself.
        double minLine = MinLineDistance(TargetXD, yD);
        for (int n = 1; n <= modeLimit; n++)
        {
            // λn grows with n, so once a stop condition holds it holds for every later mode; that
            // is why the loop breaks instead of skipping.
            double term = System.Math.Sqrt(s + n * n * System.Math.PI * System.Math.PI / (hD * hD));
            if (term <= 0.0 || double.IsNaN(term) || double.IsInfinity(term)) break;
            // Stop once the mode is saturated both at the well radius and at the line distance, or at the nearest
            // quadrature radius.
            if (term * yD >= K0Saturation && term * minLine >= K0Saturation || term * minAtMid >= K0Saturation)
            {
                break;
            }

            // cos² weights the mode by its vertical shape at the well depth; e.g. zwD/hD = 0.5
            // zeroes every odd n.
            double cos2 = System.Math.Cos(n * System.Math.PI * zwOverH);
            double prefactor = cos2 * cos2;
            double integral = graded
                ? prefactor * IntegrateK0Graded(term, rightOuter, rightInner, leftOuter, leftInner, minAtMid, uRight, uLeft)
                : prefactor * IntegrateK0Line(term, plus, minus, minAtMid);
            // A non-finite mode integral is dropped instead of propagated.
            if (!double.IsNaN(integral) && !double.IsInfinity(integral)) sum += integral;
        }

        return sum;
    }

    /// <summary>
    /// Closed-form tail of the vertical-mode series for modes at and beyond <paramref name="split"/>: the logarithmic
    /// part is summed exactly in x = exp(−π·yD/hD), the remainder term by term until it drops below the tolerance.
    /// </summary>
    private static double ClosedFormModeTail(double s, double hD, double zwOverH, double yD, int split)
    {
        if (split < 1) return 0.0;
        // A split below 1, or a ratio that is non-positive, NaN or infinite, returns zero.
        double piOverH = Math.PI * yD / hD;
        if (!(piOverH > 0.0) || double.IsInfinity(piOverH)) return 0.0;

        // Each mode is approximated by the infinite-line integral π·e^(−λ·yD)/λ, which for λ =
        // nπ/hD is (hD/n)·xⁿ. cos² is split as ½(1 + cos(n·phase)), with phase = 2π·zwOverH.
        double x = System.Math.Exp(-piOverH);
        double phase = 2.0 * Math.PI * zwOverH;
        double cosStep = System.Math.Cos(phase);
        double sinStep = System.Math.Sin(phase);

        // xn tracks x^n and cos(n·phase) follows by recurrence, avoiding one exp/cos pair per modal term.
        double xn = 1.0, cosN = 1.0, sinN = 0.0;
        double logSum = 0.0, logCosSum = 0.0;
        // Accumulates modes 1..split−1 in order to subtract them, and leaves xn = x^(split−1) and
        // cosN at the same index, so the second loop continues at mode split.
        for (int n = 1; n < split; n++)
        {
            xn *= x;
            Rotate(ref cosN, ref sinN, cosStep, sinStep);
            logSum += xn / n;
            logCosSum += xn * cosN / n;
        }

        // Exact sum over n ≥ split of ½·hD·xⁿ·(1 + cos nφ)/n, obtained as the full closed form
        // minus the partial sums.
        double logCommon = 0.5 * hD * (LogSeriesSum(x, 0.0) - logSum + (LogSeriesSum(x, phase) - logCosSum));

        // With λn = (nπ/hD)·√(1 + xd) and xd = s·hD²/(π²n²), the exact term differs from the log
        // term by (hD/n)·xⁿ·(e^(−t) − 1 − r)/(1 + r), where r = √(1 + xd) − 1 and t = π·yD/hD·n·r.
        double scaledS = s * hD * hD / (Math.PI * Math.PI);
        double correction = 0.0;
        double magnitudeSum = 0.0;
        double absLogCommon = System.Math.Abs(logCommon);
        for (int n = split; n < split + MaxDifferenceTerms; n++)
        {
            xn *= x;
            Rotate(ref cosN, ref sinN, cosStep, sinStep);
            double xd = scaledS / ((double)n * n);
            // r is written as xd/(√(1 + xd) + 1) so that nearly equal numbers are not subtracted
            // when xd is small at large n.
            double rootXd = xd / (System.Math.Sqrt(1.0 + xd) + 1.0);
            double tail = (Expm1Negative(piOverH * n * rootXd) - rootXd) / (1.0 + rootXd);

            double magnitude = 0.5 * (hD / n) * xn * System.Math.Abs(tail);
            correction += 0.5 * (hD / n) * xn * tail * (1.0 + cosN);
            magnitudeSum += magnitude;
            // Stops when a term falls below 1e-15 of |logCommon| plus the accumulated magnitudes,
            // or after 200000 terms.
            if (magnitude <= DifferenceTolerance * (absLogCommon + magnitudeSum)) break;
        }

        return logCommon + correction;
    }

    /// <summary>−½·ln((1 − x)² + 4x·sin²(b/2)), the closed form of Σ_{n≥1} xⁿ·cos(n·b)/n.</summary>
    private static double LogSeriesSum(double x, double b)
    {
        // The sin² form equals 1 − 2x·cos b + x²; e.g. b = 0 and x = 0.5 give −½·ln 0.25 = ln 2,
        // the sum of 0.5ⁿ/n.
        double sin = System.Math.Sin(0.5 * b);
        double argument = (1.0 - x) * (1.0 - x) + 4.0 * x * sin * sin;
        // A non-positive or infinite argument returns zero.
        return argument > 0.0 && !double.IsInfinity(argument) ? -0.5 * System.Math.Log(argument) : 0.0;
    }

    /// <summary>Advances (cos nφ, sin nφ) by one step of the fixed phase φ using the addition formulas.</summary>
    private static void Rotate(ref double cosN, ref double sinN, double cosStep, double sinStep)
    {
        double cosNext = cosN * cosStep - sinN * sinStep;
        double sinNext = sinN * cosStep + cosN * sinStep;
        cosN = cosNext;
        sinN = sinNext;
    }

    /// <summary>e^(−t) − 1, using its Taylor series below t = 0.01 to avoid cancellation.</summary>
    private static double Expm1Negative(double t) =>
        t < 0.01 ? -t + t * t * (0.5 + t * (-1.0 / 6.0 + t * (1.0 / 24.0 - t / 120.0))) : System.Math.Exp(-t) - 1.0;

    /// <summary>
    /// e.g. xD = 0.732 gives 0.268.
    /// </summary>
    private static double NearerEndDistance(double xD) => Math.Min(1.0 - xD, 1.0 + xD);

    /// <summary>
    /// Line integral ∫₋₁¹ K0(λ·√((xD − α)² + yD²)) dα: graded quadrature when the graded radii can be built,
    /// plain Gauss–Legendre otherwise.
    /// </summary>
    public static double IntegrateK0Line(double lambda, double xD, double yD)
    {
        // Non-positive or non-finite λ, or non-finite point coordinates, give zero.
        if (lambda <= 0.0 || double.IsNaN(lambda) || double.IsInfinity(lambda) ||
            double.IsNaN(xD) || double.IsInfinity(xD) || double.IsNaN(yD) || double.IsInfinity(yD))
        {
            return 0.0;
        }

        double minRho = MinLineDistance(xD, yD);
        // When even the closest point of the line is beyond K0 saturation, the whole integral is
        // zero.
        if (lambda * minRho >= K0Saturation) return 0.0;

        // These buffers are sized for the 32-point rule; the 48-point buffers are allocated only
        // when the graded build fails.
        Span<double> rhoPlus = stackalloc double[GradedPairs];
        Span<double> rhoMinus = stackalloc double[GradedPairs];
        Span<double> rhoLeftOuter = stackalloc double[GradedPairs];
        Span<double> rhoLeftInner = stackalloc double[GradedPairs];

        if (TryBuildGradedRadii(xD, yD, rhoPlus, rhoMinus, rhoLeftOuter, rhoLeftInner,
            out double gradedMinRho, out double uRight, out double uLeft))
        {
            return IntegrateK0Graded(lambda, rhoPlus, rhoMinus, rhoLeftOuter, rhoLeftInner,
                gradedMinRho, uRight, uLeft);
        }

        Span<double> plusLine = stackalloc double[QuadraturePairs];
        Span<double> minusLine = stackalloc double[QuadraturePairs];
        double lineMinRho = BuildLineRadii(xD, yD, plusLine, minusLine);
        return IntegrateK0Line(lambda, plusLine, minusLine, lineMinRho);
    }

    /// <summary>Shared Gauss–Legendre integrator over pre-computed radii.</summary>
    private static double IntegrateK0Line(
        double lambda,
        ReadOnlySpan<double> rhoPlus,
        ReadOnlySpan<double> rhoMinus,
        double minRho)
    {
        // minRho is the smallest node radius, so λ·minRho ≥ 26 means every node would evaluate to
        // zero.
        if (lambda * minRho >= K0Saturation) return 0.0;

        double sum = 0.0;
        // rhoPlus holds distances to α = a and rhoMinus holds distances to α = −a. On [−1, 1] the
        // Jacobian is 1, so the weights apply directly.
        for (int i = 0; i < QuadraturePairs; i++)
        {
            double term = K0LineValue(lambda, rhoPlus[i]) + K0LineValue(lambda, rhoMinus[i]);
            sum += Quadrature.weights[i] * term;
        }

        return double.IsInfinity(sum) || double.IsNaN(sum) ? 0.0 : sum;
    }

    /// <summary>
    /// Graded quadrature: each side of the field point is mapped by ρ = yD·cosh(½u(1 ± g)), so the nodes cluster
    /// near the field point where K0 is steepest.
    /// </summary>
    private static double IntegrateK0Graded(
        double lambda,
        ReadOnlySpan<double> rhoOuter,
        ReadOnlySpan<double> rhoInner,
        ReadOnlySpan<double> rhoLeftOuter,
        ReadOnlySpan<double> rhoLeftInner,
        double minRho,
        double uRight,
        double uLeft)
    {
        if (lambda * minRho >= K0Saturation) return 0.0;

        // With α − xD = yD·sinh v, the radius is yD·cosh v and dα = ρ·dv, so each leg is ∫₀ᵘ
        // K0(λρ)·ρ dv. The map v = ½u(1 ± g) contributes the factor ½u.
        double sum = 0.0;
        for (int i = 0; i < GradedPairs; i++)
        {
            double right = 0.5 * uRight * (K0LineValue(lambda, rhoOuter[i]) * rhoOuter[i] +
                                           K0LineValue(lambda, rhoInner[i]) * rhoInner[i]);
            double left = 0.5 * uLeft * (K0LineValue(lambda, rhoLeftOuter[i]) * rhoLeftOuter[i] +
                                         K0LineValue(lambda, rhoLeftInner[i]) * rhoLeftInner[i]);
            sum += GradedQuadrature.weights[i] * (right + left);
        }

        return double.IsInfinity(sum) || double.IsNaN(sum) ? 0.0 : sum;
    }

    /// <summary>Builds both graded halves from the same nodes; fails when the mapping is out of range, which the plain route covers.</summary>
    private static bool TryBuildGradedRadii(
        double xD, double yD,
        Span<double> rhoOuter, Span<double> rhoInner,
        Span<double> rhoLeftOuter, Span<double> rhoLeftInner,
        out double minRho, out double uRight, out double uLeft)
    {
        // Outputs are zeroed first so callers see defined values when false is returned.
        minRho = 0.0;
        uRight = 0.0;
        uLeft = 0.0;

        // Requires yD > 0 and xD within [−1, 1], so both legs have non-negative length.
        if (yD <= 0.0 || double.IsNaN(yD) || double.IsInfinity(yD) ||
            double.IsNaN(xD) || double.IsInfinity(xD) || xD < -1.0 || xD > 1.0) return false;

        // u is where a leg reaches the segment end, since yD·sinh u = 1 − xD; e.g. xD = 0.732 and
        // yD = 1e-4 give uRight ≈ 8.59 and uLeft ≈ 10.45.
        uRight = Math.Asinh((1.0 - xD) / yD);
        uLeft = Math.Asinh((xD + 1.0) / yD);
        if (double.IsInfinity(uRight) || double.IsInfinity(uLeft) ||
            uRight > GradedRangeLimit || uLeft > GradedRangeLimit)
        {
            return false;
        }

        double min = double.PositiveInfinity;
        for (int i = 0; i < GradedPairs; i++)
        {
            double g = GradedQuadrature.abscissas[i];
            // Outer uses v at +g and inner at −g of the same stored node. Inner radii approach yD
            // as g nears 1 and never exceed the outer ones, so only inner radii are scanned for
            // the minimum.
            rhoOuter[i] = yD * Math.Cosh(0.5 * uRight * (g + 1.0));
            rhoInner[i] = yD * Math.Cosh(0.5 * uRight * (1.0 - g));
            rhoLeftOuter[i] = yD * Math.Cosh(0.5 * uLeft * (g + 1.0));
            rhoLeftInner[i] = yD * Math.Cosh(0.5 * uLeft * (1.0 - g));
            if (rhoInner[i] < min) min = rhoInner[i];
            if (rhoLeftInner[i] < min) min = rhoLeftInner[i];
        }
        minRho = min;
        return true;
    }

    private static double K0LineValue(double lambda, double rho)
    {
        // A non-positive or non-finite radius gives zero.
        if (rho <= 0.0 || double.IsNaN(rho) || double.IsInfinity(rho)) return 0.0;
        double argument = lambda * rho;
        // Arguments at or above 26, or below 1e-300, return zero without calling the Bessel
        // function.
        if (argument >= K0Saturation || argument < 1e-300) return 0.0;
        double value = SpecialFunctions.BesselK0(argument);
        return double.IsNaN(value) || double.IsInfinity(value) ? 0.0 : value;
    }

    /// <summary>
    /// For each stored node, fills rhoPlus with the distance to α = +a and rhoMinus with the
    /// distance to α = −a, and returns the smallest of all.
    /// </summary>
    private static double BuildLineRadii(double xD, double yD, Span<double> rhoPlus, Span<double> rhoMinus)
    {
        double min = double.PositiveInfinity;
        for (int i = 0; i < QuadraturePairs; i++)
        {
            double a = Quadrature.abscissas[i];
            double r = Math.Sqrt((xD - a) * (xD - a) + yD * yD);
            double rp = Math.Sqrt((xD + a) * (xD + a) + yD * yD);
            rhoPlus[i] = r;
            rhoMinus[i] = rp;
            if (r < min) min = r;
            if (rp < min) min = rp;
        }
        return min;
    }

    /// <summary>
    /// Keeps (order + 1)/2 entries from the second half of the library's nodes and weights, e.g.
    /// indexes 24..47 for order 48. The integrators mirror each one to −a, which relies on those
    /// entries being the non-negative nodes of a symmetric even-order rule.
    /// </summary>
    private static (double[] abscissas, double[] weights) ReadQuadrature(int order)
    {
        var rule = new GaussLegendreRule(-1.0, 1.0, order);
        double[] allAbscissas = rule.Abscissas;
        double[] allWeights = rule.Weights;
        int pairs = (order + 1) / 2;
        var abscissas = new double[pairs];
        var weights = new double[pairs];
        for (int i = 0; i < pairs; i++)
        {
            abscissas[i] = allAbscissas[pairs + i];
            weights[i] = allWeights[pairs + i];
        }

        return (abscissas, weights);
    }

    /// <summary>Early-radial limit ½·hD·K0(rwD·√s) of the sandface impedance.</summary>
    internal static double EarlyRadialImage(double s, double hD, double rwD)
    {
        // e.g. rwD = 1e-3 and s = 10⁶ give an argument of 1.
        double argument = rwD * Math.Sqrt(s);
        if (argument <= 0.0 || double.IsNaN(argument) || double.IsInfinity(argument) || argument >= K0Saturation)
        {
            return 0.0;
        }

        double k0 = SpecialFunctions.BesselK0(argument);
        return double.IsNaN(k0) || double.IsInfinity(k0) ? 0.0 : 0.5 * hD * k0;
    }

    /// <summary>True once s·hD² reaches the image switch.</summary>
    internal static bool UsesEarlyRadialImage(double s, double hD)
    {
        return s * hD * hD >= ImageSwitch;
    }

    private static double MinLineDistance(double xD, double yD)
    {
        // Distance from the field point to the nearer end of the normalized segment [-1, 1].
        double clampedAlpha = xD < -1.0 ? xD + 1.0 : xD > 1.0 ? xD - 1.0 : 0.0;
        // Inside [−1, 1] the horizontal offset is zero and the result is yD; e.g. xD = 1.5 and yD
        // = 0.2 give √(0.25 + 0.04) ≈ 0.539.
        return Math.Sqrt(clampedAlpha * clampedAlpha + yD * yD);
    }

    /// <summary>
    /// Smallest n with λn·yD ≥ 26, plus two, clamped to 12..40000; e.g. yD = 0.001, s = 1 and hD =
    /// 1 give ceil(26000/π) + 2 = 8279.
    /// </summary>
    private static int FourierTermBound(double s, double hD, double yD)
    {
        // Keep modes while λ·yD stays below the K0 saturation argument.
        const double K0MinResolution = 1e-16;
        const double K0MaxArgument = 26.0;
        // The floor keeps the division finite when yD is zero.
        double yFloor = Math.Max(yD, K0MinResolution);
        double sDiff = Math.Max(0.0, K0MaxArgument / yFloor * (K0MaxArgument / yFloor) - Math.Max(s, 0.0));
        return Math.Clamp((int)Math.Ceiling(hD * Math.Sqrt(sDiff) / Math.PI) + 2, 12, MaxFourierTerms);
    }

    /// <summary>
    /// Uniform-flux sandface impedance: the early-radial image limit at large s·hD², the vertical-mode series
    /// otherwise.
    /// </summary>
    internal static double UniformFluxImpedance(double s, double hD, double zwD, double rwD)
    {
        PtaDimensionlessBounds.LaplaceS.Validate(s, nameof(s));
        if (UsesEarlyRadialImage(s, hD)) return EarlyRadialImage(s, hD, rwD);
        return VerticalModeSeries(s, hD, zwD, rwD);
    }

    /// <summary>Sandface impedance of a uniform-flux horizontal well, evaluated at xD = 0.732 by summing the
    /// segment influences.</summary>
    internal static double UniformFluxSegmentImpedance(double s, double hD, double zwD, double rwD)
    {
        double sqrtS = Math.Sqrt(s);
        if (sqrtS <= 0.0 || double.IsNaN(sqrtS) || double.IsInfinity(sqrtS)) return 0.0;
        if (hD <= 0.0 || double.IsNaN(hD) || double.IsInfinity(hD)) return 0.0;
        if (rwD <= 0.0 || double.IsNaN(rwD) || double.IsInfinity(rwD) ||
            double.IsNaN(zwD) || double.IsInfinity(zwD)) return 0.0;

        // Each segment is 2/128 = 0.015625 long.
        int n = UniformPressureSegments;

        double dx = 2.0 / n;
        double yw = rwD;
        // The field point is fixed at xD = 0.732, at distance rwD from the well's line.
        double xw = 0.732;
        double zwOverH = zwD / hD;

        Span<double> rhoOuter = stackalloc double[GradedPairs];
        Span<double> rhoInner = stackalloc double[GradedPairs];
        Span<double> rhoLeftOuter = stackalloc double[GradedPairs];
        Span<double> rhoLeftInner = stackalloc double[GradedPairs];

        double influenceSum = 0.0;
        for (int segment = 0; segment < n; segment++)
        {
            double left = -1.0 + segment * dx;
            double right = left + dx;
            // SegmentInfluence carries a factor of 2 on its modes; halving gives ½ on the n = 0
            // term and cos² on each mode, the same weighting as GradedModeSeries, summed segment
            // by segment.
            influenceSum += 0.5 * SegmentInfluence(
                s, sqrtS, xw, yw, left, right, hD, zwOverH,
                rhoOuter, rhoInner, rhoLeftOuter, rhoLeftInner);
        }

        return double.IsNaN(influenceSum) || double.IsInfinity(influenceSum) ? 0.0 : influenceSum;
    }

    /// <summary>
    /// Sandface impedance of a uniform-pressure horizontal well: the wellbore is split into
    /// <see cref="UniformPressureSegments"/> segments of unknown uniform flux, and the influence system is solved for
    /// the common wellbore pressure. Falls back to the early-radial limit when the solve fails at large s·hD².
    /// </summary>
    private static double UniformPressureImpedance(double s, double hD, double zwD, double rwD)
    {
        double sqrtS = Math.Sqrt(s);
        // Degenerate s, hD, rwD or zwD give zero impedance instead of throwing.
        if (sqrtS <= 0.0 || double.IsNaN(sqrtS) || double.IsInfinity(sqrtS)) return 0.0;
        if (hD <= 0.0 || double.IsNaN(hD) || double.IsInfinity(hD)) return 0.0;
        if (rwD <= 0.0 || double.IsNaN(rwD) || double.IsInfinity(rwD) ||
            double.IsNaN(zwD) || double.IsInfinity(zwD)) return 0.0;

        int n = UniformPressureSegments;

        double dx = 2.0 / n;
        double yw = rwD;
        // Influences are evaluated at the midpoint of the first segment.
        double xw = -1.0 + 0.5 * dx;
        double zwOverH = zwD / hD;

        Span<double> influ = stackalloc double[n];
        Span<double> rhoOuter = stackalloc double[GradedPairs];
        Span<double> rhoInner = stackalloc double[GradedPairs];
        Span<double> rhoLeftOuter = stackalloc double[GradedPairs];
        Span<double> rhoLeftInner = stackalloc double[GradedPairs];

        // Segments are equal and the field point sits at the centre of segment 0, so influ[d] is
        // the influence of the segment d places away. The same value serves every segment pair
        // with |i − j| = d.
        for (int segment = 0; segment < n; segment++)
        {
            double left = -1.0 + segment * dx;
            double right = left + dx;
            influ[segment] = SegmentInfluence(
                s, sqrtS, xw, yw, left, right, hD, zwOverH,
                rhoOuter, rhoInner, rhoLeftOuter, rhoLeftInner);
        }

        double pwd = SolveUniformPressure(influ, dx);
        // A failed solve or a non-positive pressure becomes the early-radial value only when s·hD²
        // ≥ 40000; otherwise the result is zero.
        if (double.IsNaN(pwd) || double.IsInfinity(pwd) || !(pwd > 0.0))
        {
            return UsesEarlyRadialImage(s, hD) ? EarlyRadialImage(s, hD, rwD) : 0.0;
        }

        return pwd;
    }

    /// <summary>
    /// Influence at (x, y) of a unit-flux segment [left, right]: the n = 0 term plus the cos(nπz/h) modes, with the
    /// closed-form tail taking over once the field point lies far enough inside the segment.
    /// </summary>
    private static double SegmentInfluence(
        double s,
        double sqrtS,
        double x,
        double y,
        double left,
        double right,
        double hD,
        double zwOverH,
        Span<double> rhoOuter,
        Span<double> rhoInner,
        Span<double> rhoLeftOuter,
        Span<double> rhoLeftInner)
    {
        // λn ≥ √s for every mode, so for a point outside the segment, a saturated n = 0 term means
        // every mode is saturated.
        bool insideChannel = x >= left && x <= right;
        double distance = SegmentDistance(x, y, left, right);
        if (!insideChannel && sqrtS * distance >= K0Saturation)
        {
            return 0.0;
        }

        // n = 0 term.
        double influence = IntegrateSegment(
            sqrtS, x, y, left, right, rhoOuter, rhoInner, rhoLeftOuter, rhoLeftInner);

        // Distance from the field point to the nearer segment end; zero for a point outside.
        double halfLength = insideChannel ? Math.Min(x - left, right - x) : 0.0;

        for (int n = 1; n <= MaxFourierTerms; n++)
        {
            double piN = n * Math.PI / hD;
            double lambdaN = Math.Sqrt(s + piN * piN);
            if (lambdaN <= 0.0 || double.IsNaN(lambdaN) || double.IsInfinity(lambdaN)) break;

            // With λn·halfLength ≥ 20 at both ends, the segment acts as an infinite line for this
            // and later modes. The closed form from n then replaces the rest, and the factor 2
            // matches the 2·cos² prefactor. E.g. the first segment's midpoint has halfLength
            // 0.0078125, so the switch is at λn ≥ 2560, near n = 815 for hD = 1.
            if (insideChannel && lambdaN * halfLength >= UniformPressureTailSwitch)
            {
                // The remaining modes are summed in closed form.
                influence += 2.0 * ClosedFormModeTail(s, hD, zwOverH, y, n);
                break;
            }

            // Otherwise the loop stops once the mode is saturated at the segment's nearest point.
            if (lambdaN * distance >= K0Saturation) break;

            double cosN = System.Math.Cos(n * System.Math.PI * zwOverH);
            double prefactor = 2.0 * cosN * cosN;
            // Modes with a zero cos² weight skip the integral.
            if (prefactor != 0.0)
                influence += prefactor * IntegrateSegment(
                    lambdaN, x, y, left, right, rhoOuter, rhoInner, rhoLeftOuter, rhoLeftInner);
        }

        return double.IsNaN(influence) || double.IsInfinity(influence) ? 0.0 : influence;
    }

    private static double IntegrateSegment(
        double lambda,
        double x,
        double y,
        double left,
        double right,
        Span<double> rhoOuter,
        Span<double> rhoInner,
        Span<double> rhoLeftOuter,
        Span<double> rhoLeftInner)
    {
        // Zero for non-positive λ or y, or for an empty segment.
        if (lambda <= 0.0 || y <= 0.0 || right <= left) return 0.0;

        double distance = SegmentDistance(x, y, left, right);
        if (lambda * distance >= K0Saturation) return 0.0;

        // A field point over the segment gets graded legs split at x, with the plain rule as
        // fallback.
        if (x >= left && x <= right)
        {
            if (TryIntegrateGradedSegment(lambda, y, x - left, right - x,
                rhoOuter, rhoInner, rhoLeftOuter, rhoLeftInner, out double gradedValue))
            {
                return gradedValue;
            }

            return IntegratePlainInterval(lambda, x, y, left, right);
        }

        // Outside the segment, only the part within 26/λ of the nearer end can contribute, so the
        // plain rule covers just that window; e.g. λ = 100 keeps up to 0.26 on either side of the
        // clamped point.
        double d = K0Saturation / lambda;
        double clampedX = Math.Clamp(x, left, right);
        double lo = Math.Max(left, clampedX - d);
        double hi = Math.Min(right, clampedX + d);
        return IntegratePlainInterval(lambda, x, y, lo, hi);
    }

    /// <summary>
    /// Graded quadrature for a field point on the segment, split at the field point into its left and right legs.
    /// </summary>
    private static bool TryIntegrateGradedSegment(
        double lambda,
        double y,
        double leftLength,
        double rightLength,
        Span<double> rhoOuter,
        Span<double> rhoInner,
        Span<double> rhoLeftOuter,
        Span<double> rhoLeftInner,
        out double integral)
    {
        integral = 0.0;
        // A zero-length leg gets u = 0, so its factor ½u makes it contribute nothing.
        double uRight = rightLength > 0.0 ? Math.Asinh(rightLength / y) : 0.0;
        double uLeft = leftLength > 0.0 ? Math.Asinh(leftLength / y) : 0.0;
        // Fails when u exceeds 100, leaving IntegratePlainInterval to cover the segment.
        if (double.IsNaN(uRight) || double.IsNaN(uLeft) ||
            double.IsInfinity(uRight) || double.IsInfinity(uLeft) ||
            uRight > GradedRangeLimit || uLeft > GradedRangeLimit)
        {
            return false;
        }

        double min = double.PositiveInfinity;
        for (int i = 0; i < GradedPairs; i++)
        {
            double g = GradedQuadrature.abscissas[i];
            rhoOuter[i] = y * Math.Cosh(0.5 * uRight * (g + 1.0));
            rhoInner[i] = y * Math.Cosh(0.5 * uRight * (1.0 - g));
            rhoLeftOuter[i] = y * Math.Cosh(0.5 * uLeft * (g + 1.0));
            rhoLeftInner[i] = y * Math.Cosh(0.5 * uLeft * (1.0 - g));
            // Minimum over the inner radii, as in TryBuildGradedRadii, so IntegrateK0Graded can
            // return zero early.
            if (rhoInner[i] < min) min = rhoInner[i];
            if (rhoLeftInner[i] < min) min = rhoLeftInner[i];
        }

        integral = IntegrateK0Graded(
            lambda, rhoOuter, rhoInner, rhoLeftOuter, rhoLeftInner, min, uRight, uLeft);
        return true;
    }

    /// <summary>Plain Gauss–Legendre rule for K0 over [lo, hi].</summary>
    private static double IntegratePlainInterval(double lambda, double x, double y, double lo, double hi)
    {
        if (hi <= lo) return 0.0;

        // Nodes map to mid ± halfWidth·a, and halfWidth is the Jacobian; e.g. [0, 0.5] gives mid
        // 0.25 and halfWidth 0.25.
        double mid = 0.5 * (lo + hi);
        double halfWidth = 0.5 * (hi - lo);
        double sum = 0.0;
        for (int i = 0; i < QuadraturePairs; i++)
        {
            double a = Quadrature.abscissas[i];
            double weight = Quadrature.weights[i];
            sum += weight * (K0At(lambda, x, y, mid + halfWidth * a) + K0At(lambda, x, y, mid - halfWidth * a));
        }

        double value = halfWidth * sum;
        return double.IsNaN(value) || double.IsInfinity(value) ? 0.0 : value;
    }

    private static double K0At(double lambda, double x, double y, double alpha)
    {
        // Radius from (x, y) to the source point (alpha, 0).
        double r = x - alpha;
        return K0LineValue(lambda, Math.Sqrt(r * r + y * y));
    }

    private static double SegmentDistance(double x, double y, double left, double right)
    {
        // e.g. x = 1.2 and y = 0.1 over [0, 1] give √(0.04 + 0.01) ≈ 0.224.
        double clampedX = Math.Clamp(x, left, right);
        return Math.Sqrt((x - clampedX) * (x - clampedX) + y * y);
    }

    /// <summary>
    /// Solves the Toeplitz influence system for the segment fluxes and the common wellbore pressure, with the fluxes
    /// weighted by the segment length summing to one; returns the pressure.
    /// </summary>
    private static double SolveUniformPressure(ReadOnlySpan<double> influ, double dx)
    {
        // The unknowns are the n segment fluxes and the pressure p. Row i states Σ_j influ[|i −
        // j|]·q_j − p = 0, so every segment sees the same pressure, and the last row Σ dx·q_j = 1
        // fixes the total rate.
        int n = influ.Length;
        int matrixDimension = n + 1;

        // 129 × 129 = 16641 doubles, about 133 KB of stack; the size grows with the square of
        // UniformPressureSegments.
        Span<double> matrixData = stackalloc double[matrixDimension * matrixDimension];
        Span<double> rhs = stackalloc double[matrixDimension];

        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < n; j++)
            {
                int difference = i >= j ? i - j : j - i;
                matrixData[i * matrixDimension + j] = influ[difference];
            }

            matrixData[i * matrixDimension + n] = -1.0;
            rhs[i] = 0.0;
        }

        for (int j = 0; j < n; j++)
        {
            matrixData[n * matrixDimension + j] = dx;
        }

        matrixData[n * matrixDimension + n] = 0.0;
        rhs[n] = 1.0;

        // A singular or non-finite system returns NaN, which UniformPressureImpedance replaces
        // with its fallback.
        if (!Eliminate(matrixData, rhs, matrixDimension)) return double.NaN;

        // After elimination rhs holds the solution, and index n is the pressure.
        return rhs[n];
    }

    /// <summary>In-place partial-pivoted Gaussian elimination over a row-major workspace; leaves the solution in rhs.</summary>
    private static bool Eliminate(Span<double> a, Span<double> rhs, int m)
    {
        // Each column takes as pivot the row with the largest magnitude at or below the diagonal.
        for (int k = 0; k < m; k++)
        {
            int pivotRow = k;
            double best = Math.Abs(a[k * m + k]);
            for (int i = k + 1; i < m; i++)
            {
                double magnitude = Math.Abs(a[i * m + k]);
                if (magnitude > best)
                {
                    best = magnitude;
                    pivotRow = i;
                }
            }

            // A zero or non-finite pivot means no solution; false leaves a and rhs only partly
            // reduced.
            if (best <= 0.0 || double.IsNaN(best) || double.IsInfinity(best)) return false;

            if (pivotRow != k)
            {
                // Only columns k onward are swapped, because both rows already hold zeros to the
                // left of k.
                for (int j = k; j < m; j++)
                {
                    double tmp = a[k * m + j];
                    a[k * m + j] = a[pivotRow * m + j];
                    a[pivotRow * m + j] = tmp;
                }

                double tmpR = rhs[k];
                rhs[k] = rhs[pivotRow];
                rhs[pivotRow] = tmpR;
            }

            double ukk = a[k * m + k];
            for (int i = k + 1; i < m; i++)
            {
                double factor = a[i * m + k] / ukk;
                if (factor == 0.0) continue;

                // The eliminated entry is set to exactly zero instead of computed, so later swaps
                // and back substitution read an exact zero.
                a[i * m + k] = 0.0;
                for (int j = k + 1; j < m; j++) a[i * m + j] -= factor * a[k * m + j];
                rhs[i] -= factor * rhs[k];
            }
        }

        // Back substitution overwrites rhs from the last row up; a zero or non-finite diagonal, or
        // a non-finite result, returns false.
        for (int i = m - 1; i >= 0; i--)
        {
            double sum = rhs[i];
            for (int j = i + 1; j < m; j++) sum -= a[i * m + j] * rhs[j];

            double aii = a[i * m + i];
            if (aii == 0.0 || double.IsNaN(aii) || double.IsInfinity(aii)) return false;

            rhs[i] = sum / aii;
            if (double.IsNaN(rhs[i]) || double.IsInfinity(rhs[i])) return false;
        }

        return true;
    }
}
