using MathNet.Numerics;
using MathNet.Numerics.Integration;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Boundaries;
using Mimebex.Engineering.PTA.MathFunctions;
using Mimebex.Engineering.PTA.Models;
using Mimebex.Numerics.Laplace;

namespace Mimebex.Engineering.PTA.FracturedVertical;

/// <summary>
/// Vertical-fracture wellbore pressure model (see <see cref="FracturedVerticalCatalog"/>):
/// uniform-flux, infinite-conductivity and finite-conductivity fractures in an
/// infinite-acting reservoir, plus a uniform-flux fracture in a closed rectangle.
/// The dimensionless wellbore pressure is inverted from Laplace space with wellbore
/// storage and skin; closed-rectangle image terms are added in real time.
/// </summary>
public sealed class FracturedVerticalModel : PtaModelBase
{
    private readonly FracturedVerticalKind _kind;
    private readonly double _xf;
    /// <summary>
    /// xf / rw, which is above 1 because xf &gt; rw is enforced. Time and storage are divided by
    /// its square.
    /// </summary>
    private readonly double _xfD;
    private readonly double? _fcd;
    private readonly ClosedRectangleGeometry? _closedRectangle;

    /// <summary>Stehfest terms for vertical-fracture wellbore pressure.</summary>
    public const int StehfestTermCount = 10;
    /// <summary>
    /// Used only when the 10-term inversion returns a negative or non-finite value.
    /// </summary>
    private const int StehfestFallbackTermCount = 8;
    private const int QuadratureOrder = 48;
    /// <summary>Saturation argument for the <token>K_0</token> integral.</summary>
    private const double K0IntegralSaturation = 20.0;
    /// <summary>
    /// Cap on the estimated image-evaluation work. ClosedRectangleImagePwd throws above it instead
    /// of running.
    /// </summary>
    private const int FractureImageWorkBudget = 5_000_000;
    /// <summary>
    /// Weight for a near image, which costs a full line-source quadrature instead of one table
    /// lookup.
    /// </summary>
    private const int QuadratureWork = 16;

    /// <summary>Create a vertical-fracture model.</summary>
    public FracturedVerticalModel(
        Fluid fluid, Well well, Reservoir reservoir,
        FracturedVerticalKind kind, double xf, double? fcd = null)
        : base(fluid, well, reservoir)
    {
        FracturedVerticalParameters.ValidateKind(kind);
        ReservoirLengthBounds.DistancePositive.Validate(xf, nameof(xf));
        // DistancePositive alone does not ensure xf > rw. This check keeps xfD above 1.
        if (xf <= well.Rw || !double.IsFinite(xf))
            throw new ArgumentOutOfRangeException(nameof(xf), xf,
                "Fracture half-length xf must be a finite value greater than the wellbore radius r_w.");

        if (kind == FracturedVerticalKind.FiniteConductivity)
        {
            if (fcd is null)
                throw new ArgumentNullException(nameof(fcd),
                    "Finite conductivity requires FCD = kf wf / (k xf).");
            FracturedVerticalParameters.ValidateFcd(fcd.Value);
            _fcd = fcd.Value;
        }
        else
        {
            if (fcd is not null)
                throw new ArgumentException("FCD is only used with FiniteConductivity.", nameof(fcd));
            _fcd = null;
        }

        _xfD = FracturedVerticalParameters.DimensionlessHalfLength(xf, well.Rw);
        _kind = kind;
        _xf = xf;
        _closedRectangle = null;
    }

    /// <summary>
    /// Create a boxed model: only uniform-flux responses use closed-rectangle image summation.
    /// </summary>
    public FracturedVerticalModel(
        Fluid fluid, Well well, Reservoir reservoir,
        FracturedVerticalKind kind, double xf, ClosedRectangleGeometry closedRectangle)
        : base(fluid, well, reservoir)
    {
        ArgumentNullException.ThrowIfNull(closedRectangle);

        FracturedVerticalParameters.ValidateKind(kind);
        if (kind != FracturedVerticalKind.UniformFlux)
            throw new ArgumentOutOfRangeException(nameof(kind), kind,
                "Closed-rectangle vertical fracture is uniform-flux only. Infinite / finite conductivity in a box is deferred.");

        ReservoirLengthBounds.DistancePositive.Validate(xf, nameof(xf));
        if (xf <= well.Rw || !double.IsFinite(xf))
            throw new ArgumentOutOfRangeException(nameof(xf), xf,
                "Fracture half-length xf must be a finite value greater than the wellbore radius r_w.");
        // xfD is built from well.Rw, so the geometry must describe the same wellbore to within
        // 1e-12.
        if (Math.Abs(closedRectangle.Rw - well.Rw) > 1e-12)
            throw new ArgumentException(
                "Closed-rectangle geometry r_w must match the well r_w.", nameof(closedRectangle));
        // The fracture must fit inside the rectangle before any image terms are evaluated.
        closedRectangle.EnsureFractureFits(xf);

        _xfD = FracturedVerticalParameters.DimensionlessHalfLength(xf, well.Rw);
        _kind = kind;
        _xf = xf;
        _fcd = null;
        _closedRectangle = closedRectangle;
    }

    public string Name => _closedRectangle is not null
        ? FracturedVerticalCatalog.UniformFluxClosedRectangle
        : FracturedVerticalCatalog.NameOf(_kind);
    public FracturedVerticalKind Kind => _kind;
    public double Xf => _xf;
    public double? Fcd => _fcd;
    public double XfD => _xfD;
    public ClosedRectangleGeometry? ClosedRectangle => _closedRectangle;

    /// <summary>Wellbore pressure drop at wellbore time, using <token>Td/xfD²</token>.</summary>
    public override double PressureDrop(double time, double q)
    {
        ValidateProperties();
        TimeBounds.Hours.Validate(time, nameof(time));
        // Zero time returns zero directly, so the inversion is never asked for t = 0.
        if (time == 0.0) return 0.0;

        // Example: xf = 200, rw = 0.5 gives xfD = 400, so tDxf = tD / 160000.
        double tDxf = TdXf(time);
        double pwd = InvertWellbore(tDxf, CdXf(), Well.SkinFactor, _kind, _fcd);
        if (_closedRectangle is not null)
            pwd += ClosedRectangleImagePwd(tDxf, _xf, _closedRectangle);
        return GuardDeltaP(FromDimensionlessPressureDrop(pwd, q), q);
    }

    /// <summary>Fracture half-length dimensionless time, <token>Td/xfD²</token>.</summary>
    public double TdXf(double time) => Td(time) / (_xfD * _xfD);

    /// <summary>Dimensionless storage constant with the xf² factor only.</summary>
    public double CdXf() => Cd() / (_xfD * _xfD);

    private static double InvertWellbore(
        double tDxf, double cdXf, double skinFactor, FracturedVerticalKind kind, double? fcd)
    {
        double pwd = Stehfest.Inverse(
            s => PwdInLaplaceSpace(s, cdXf, skinFactor, kind, fcd), tDxf, StehfestTermCount);
        // A negative or non-finite pwd counts as a failed inversion.
        if (IsPhysicalPwd(pwd)) return pwd;

        pwd = Stehfest.Inverse(
            s => PwdInLaplaceSpace(s, cdXf, skinFactor, kind, fcd), tDxf, StehfestFallbackTermCount);
        if (IsPhysicalPwd(pwd)) return pwd;

        // Both inversions failed: at the no-storage, no-skin limit fall back to the
        // flow-regime asymptotes (bilinear / linear early, IARF late).
        if (cdXf == 0.0 && skinFactor == 0.0)
        {
            if (kind == FracturedVerticalKind.FiniteConductivity && fcd is double fcdValue)
            {
                // The finite kind has no early linear branch here; outside the bilinear window it
                // goes straight to IARF.
                if (!BilinearFlow.IsWithinWindow(tDxf, fcdValue))
                    return FracturedVerticalParameters.LateIarfPwd(kind, tDxf, fcdValue);
                return BilinearFlow.Pwd(tDxf, fcdValue);
            }

            // tDxf = 0.1 is the switch point between early linear and IARF.
            if (tDxf < 0.1)
                return FracturedVerticalParameters.EarlyLinearPwd(tDxf);
            return FracturedVerticalParameters.LateIarfPwd(kind, tDxf);
        }
        return pwd;
    }

    private static bool IsPhysicalPwd(double pwd)
        => double.IsFinite(pwd) && pwd >= 0.0;

    /// <summary>
    /// Laplace-domain dimensionless wellbore pressure,
    /// <token>p̄_wD = (Z̄ + S) / (s·(1 + C_DxF·s·(Z̄ + S)))</token>.
    /// </summary>
    public static double PwdInLaplaceSpace(
        double s, double cdXf, double skinFactor, FracturedVerticalKind kind, double? fcd = null)
    {
        PtaDimensionlessBounds.LaplaceS.Validate(s, nameof(s));
        PtaDimensionlessBounds.Storage.Validate(cdXf, nameof(cdXf));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        FracturedVerticalParameters.ValidateKind(kind);

        // Sandface impedance Z̄ (have s·p̄_sf,D = Z̄); add skin, then solve for p̄_wD.
        double z = SandfaceImpedance(s, kind, fcd) + skinFactor;
        // With cdXf = 0 this reduces to s, giving p̄ = z / s.
        double den = s * (1.0 + cdXf * s * z);
        // A zero or non-finite denominator yields 0 instead of NaN or infinity.
        if (Math.Abs(den) < 1e-30 || !double.IsFinite(den) || !double.IsFinite(z)) return 0.0;
        return z / den;
    }

    // Z̄ = s·p̄_sf,D per kind; the uniform-flux kind uses an internal K_0 integral.
    private static double SandfaceImpedance(double s, FracturedVerticalKind kind, double? fcd)
    {
        if (kind == FracturedVerticalKind.FiniteConductivity)
        {
            if (fcd is null)
                throw new ArgumentNullException(nameof(fcd),
                    "Finite conductivity requires FCD = kf wf / (k xf).");
            return FiniteConductivityKernel.SandfaceImpedance(s, fcd.Value);
        }
        if (kind == FracturedVerticalKind.InfiniteConductivity)
            return FiniteConductivityKernel.UniformPressureImpedance(s);

        // Z̄ = ( ∫_0^{√s} K_0(τ) dτ ) / √s.
        double z = Math.Sqrt(s);
        if (!(z > 0.0) || !double.IsFinite(z)) return 0.0;
        // Past this threshold the integral is taken as saturated, giving π / (2√s).
        if (z >= 74.62686567164178) return Math.PI / (2.0 * z);

        double integral = IntegrateK0FromZero(z);
        double zBar = integral / z;
        if (!double.IsFinite(zBar)) return Math.PI / (2.0 * z);
        return zBar;
    }

    /// <summary>∫_0^z K_0(τ) dτ.</summary>
    private static double IntegrateK0FromZero(double z)
    {
        if (!(z > 0.0) || !double.IsFinite(z)) return 0.0;
        // ∫_0^∞ K_0 = π/2, and this value is treated as reached from z = 20 onward.
        if (z >= K0IntegralSaturation) return Math.PI / 2.0;

        // With τ = v², the logarithmic singularity of K_0 at 0 becomes v·K_0(v²). That term tends
        // to 0, and the upper limit becomes √z.
        double ub = Math.Sqrt(z);
        double integral = GaussLegendreRule.Integrate(
            K0SubstitutedIntegrand, 0.0, ub, QuadratureOrder);
        // Fallback ramps linearly to π/2 at the saturation point. For example, z = 5 gives π/8.
        if (!double.IsFinite(integral)) return Math.PI / 2.0 * Math.Min(1.0, z / K0IntegralSaturation);
        // ∫_0^ub v·K_0(v²) dv with v² = τ and dτ = 2 v dv.
        return 2.0 * integral;
    }

    private static double K0SubstitutedIntegrand(double v)
    {
        if (v <= 0.0) return 0.0;
        double x = v * v;
        // Guards underflow; v·K_0(v²) tends to zero there anyway.
        if (x < 1e-300) return 0.0;
        double k0 = SpecialFunctions.BesselK0(x);
        if (!double.IsFinite(k0)) return 0.0;
        return v * k0;
    }

    /// <summary>
    /// Dimensionless uniform-flux line-source drawdown in the infinite-acting
    /// homogeneous reservoir,
    /// <token>p_D(xD, yD, t_Dxf) = ½ · ∫_{−1}^{1} p_D,line(t_Dxf, r(α)) dα</token>,
    /// with <token>r(α)² = (xD − α)² + yD²</token>.
    /// Callers pass already-scaled <paramref name="tDxf"/>, <paramref name="xD"/>, and
    /// <paramref name="yD"/>.
    /// </summary>
    public static double UniformFluxLineSourcePwd(double tDxf, double xD, double yD)
    {
        PtaDimensionlessBounds.TimePositive.Validate(tDxf, nameof(tDxf));

        if (!double.IsFinite(xD) || !double.IsFinite(yD)) return 0.0;

        double integral = GaussLegendreRule.Integrate(
            alpha => UniformFluxLineSourceIntegrand(tDxf, xD, yD, alpha),
            -1.0, 1.0, QuadratureOrder);
        if (!double.IsFinite(integral)) return 0.0;
        // The ½ averages over α in [−1, 1], an interval of length 2.
        return 0.5 * integral;
    }

    private static double UniformFluxLineSourceIntegrand(
        double tDxf, double xD, double yD, double alpha)
    {
        double dx = xD - alpha;
        double r = Math.Sqrt(dx * dx + yD * yD);
        if (!(r > 0.0) || !double.IsFinite(r)) return 0.0;

        double u = r * r / (4.0 * tDxf);
        // A point with u > 40 is taken as contributing nothing. This is the same cutoff the image
        // bounds use.
        if (u > 40.0 || !double.IsFinite(u)) return 0.0;
        if (r > 1e10) return 0.0;

        double pd = InfiniteHomogeneousReservoir.Pd(tDxf, r);
        if (!double.IsFinite(pd)) return 0.0;
        return pd;
    }

    /// <summary>
    /// Image contribution of a closed rectangle to the uniform-flux fracture response:
    /// the sum over image fractures (excluding the well's own) of their line-source
    /// pressure at the well. Distant images use the point-source term; near images use
    /// the finite uniform-flux line source.
    /// </summary>
    public static double ClosedRectangleImagePwd(
        double tDxf, double xf, ClosedRectangleGeometry geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        PtaDimensionlessBounds.TimePositive.Validate(tDxf, nameof(tDxf));
        ReservoirLengthBounds.DistancePositive.Validate(xf, nameof(xf));
        geometry.EnsureFractureFits(xf);

        // Example: xf = 100, Xe = 1000, tDxf = 10 gives ceil(100·√400 / 1000) = 2, so m = 2.
        double m = FractureImageIndexBound(tDxf, xf, geometry.Xe);
        double n = FractureImageIndexBound(tDxf, xf, geometry.Ye);
        // Four images per cell over (2m+1)(2n+1) cells, minus the well itself. For m = n = 2 that
        // is 4·25 − 1 = 99.
        double workHigh = 4.0 * (2.0 * m + 1.0) * (2.0 * n + 1.0) - 1.0;

        // Only images in cells within about 4·xf of the well can need quadrature, and those are
        // charged at QuadratureWork each.
        double mLow = Math.Min(m, Math.Ceiling(4.0 * xf / geometry.Xe) + 1.0);
        double nLow = Math.Min(n, Math.Ceiling(4.0 * xf / geometry.Ye) + 1.0);
        double workLow = 4.0 * (2.0 * mLow + 1.0) * (2.0 * nLow + 1.0) - 1.0;
        double work = workHigh + QuadratureWork * workLow;
        // The budget is checked before renting the table or entering the loop.
        if (!double.IsFinite(work) || work > FractureImageWorkBudget)
            throw ImageBudgetExceededException.ForWorkBudget(nameof(tDxf), work, FractureImageWorkBudget);

        int maxM = (int)m;
        int maxN = (int)n;
        // The rented table is returned in finally, even when a term throws.
        LineSourceTermTable segments = LineSourceTermTable.Rent(maxM, maxN);
        try
        {
            double sum = 0.0;
            foreach ((double xi, double eta) in geometry.ImageCentersExcludingWell(maxM, maxN))
            {
                double dx = geometry.Xw - xi;
                double dy = geometry.Yw - eta;
                double rd = Math.Sqrt(dx * dx + dy * dy);
                if (!(rd > 0.0) || !double.IsFinite(rd)) continue;

                // The cutoff uses the nearest approach of the image fracture, rd − xf. An image
                // centred far away but reaching close is therefore kept.
                double rPass = Math.Max(0.0, rd - xf);
                double encoded = rPass * rPass / (4.0 * tDxf * xf * xf);
                if (encoded > 40.0 || !double.IsFinite(encoded)) continue;

                double contribution;
                // Beyond 8·xf an image is treated as a point source from the table. Nearer ones
                // use the finite line source.
                if (rd > 8.0 * xf)
                {
                    double rdXf = rd / xf;
                    // Validate is called only above the maximum, so here it always throws.
                    if (rdXf > PtaDimensionlessBounds.Radius.Max)
                        PtaDimensionlessBounds.Radius.Validate(rdXf, "rd");
                    contribution = segments.Term(rdXf * rdXf / (4.0 * tDxf));
                }
                else
                {
                    // Offsets are scaled by xf to match the dimensionless coordinates.
                    contribution = UniformFluxLineSourcePwd(tDxf, dx / xf, dy / xf);
                }
                if (double.IsFinite(contribution)) sum += contribution;
            }
            return sum;
        }
        finally
        {
            segments.Return();
        }
    }

    // Image index bound so that rd²/(4·tDxf) stays within 40 (rd in units of xf).
    private static double FractureImageIndexBound(double tDxf, double xf, double length)
    {
        // A non-positive length or xf yields a single ring of images.
        if (!(length > 0.0) || !(xf > 0.0)) return 1.0;
        return Math.Max(1.0, Math.Ceiling(xf * Math.Sqrt(40.0 * tDxf) / length));
    }
}
