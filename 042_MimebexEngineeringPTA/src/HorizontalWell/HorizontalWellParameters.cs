using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Boundaries;

namespace Mimebex.Engineering.PTA.HorizontalWell;

/// <summary>
/// Inputs for the horizontal-well backend curves. All geometry uses oilfield field units: feet for
/// distance; permeability, porosity, pressure, viscosity, rate, and compressibility use the same oilfield
/// units as the rest of the PTA app.
/// </summary>
public sealed class HorizontalWellParameters
{
    /// <summary>
    /// Dimensionless observation abscissa <c>xD</c> used by the infinite-conductivity early-time kernel.
    /// </summary>
    public const double InfiniteConductivityObservationXd = 0.732;
    /// <summary>
    /// Drainhole length in feet. ValidateLw requires it to exceed twice the wellbore radius, so the
    /// default 1000 ft passes for any radius below 500 ft.
    /// </summary>
    public double Lw { get; set; } = 1000.0;

    /// <summary>
    /// Drainhole standoff <c>zw</c> above the bottom boundary, in feet. Must satisfy
    /// <c>wellboreRadius &lt; zw &lt; h − wellboreRadius</c>. Default <c>25 ft</c>.
    /// </summary>
    public double Zw { get; set; } = 25.0;

    public HorizontalWellKind Kind { get; set; } = HorizontalWellKind.InfiniteReservoir;
    /// <summary>
    /// Null unless a rectangle is supplied. ValidateBoxFit throws on null, so this must be set
    /// before a fit check.
    /// </summary>
    public ClosedRectangleGeometry? ClosedRectangle { get; set; }

    /// <summary>Half of the drainhole length, <c>Lw/2</c>, in feet.</summary>
    public static double HalfLength(double lwFt)
    {
        // The bound check rejects non-positive input, and infinity is caught by the explicit
        // finite test. Example: Lw = 1000 ft gives 500 ft.
        ReservoirLengthBounds.DistancePositive.Validate(lwFt, nameof(lwFt));

        if (!double.IsFinite(lwFt))
        {
            throw new ArgumentOutOfRangeException(nameof(lwFt), lwFt, "Horizontal-well length Lw must be a finite value greater than zero.");
        }

        return 0.5 * lwFt;
    }

    /// <summary>
    /// Dimensionless half length <c>lxD = (Lw/2)/rw</c> with the drainhole length.
    /// Throws when <c>wellboreRadiusFt</c> is not positive finite or when <c>lwFt</c> does not exceed
    /// <c>2 rw</c>.
    /// </summary>
    public static double DimensionlessHalfLength(double lwFt, double wellboreRadiusFt)
    {
        ValidateLw(lwFt, wellboreRadiusFt);

        // ValidateLw above guarantees rw > 0, so this never divides by zero. Example: Lw = 1000 ft
        // and rw = 0.25 ft give lxD = 500 / 0.25 = 2000.
        return HalfLength(lwFt) / wellboreRadiusFt;
    }

    /// <summary>
    /// Explicit radial-flow pressure <c>pwD = −(hD/4) · Ei(−rwD² / (4 tDL))</c> with the
    /// dimensionless thickness <c>hD = h/L</c> and the dimensionless wellbore radius <c>rwD = rw/L</c>.
    /// Throws when any argument is not positive finite.
    /// </summary>
    public static double EarlyRadialPwd(double tDL, double hD, double rwD)
    {
        PtaDimensionlessBounds.TimePositive.Validate(tDL, nameof(tDL));
        ValidatePositiveFinite(hD, nameof(hD), "Dimensionless thickness hD = h/L");
        ValidatePositiveFinite(rwD, nameof(rwD), "Dimensionless wellbore radius rwD = rw/L");

        // For very small tDL this can overflow to infinity, and for very large tDL it can
        // underflow to zero. The check below returns 0 in both cases instead of evaluating Ei
        // there.
        var negativeArgument = (rwD * rwD) / (4.0 * tDL);

        if (!(negativeArgument > 0.0) || !double.IsFinite(negativeArgument))
        {
            return 0.0;
        }

        // Ei of a negative argument is negative, so the negation below gives a positive pwD.
        var ei = MathFunctions.ExponentialIntegral.Evaluate(-negativeArgument);

        if (!double.IsFinite(ei))
        {
            return 0.0;
        }

        return -(hD / 4.0) * ei;
    }

    /// <summary>
    /// Linear-flow pressure <c>pwD = (π tDL)^0.5</c>, with
    /// slope <c>0.5 · sqrt(π/tDL)</c>. Throws when <c>tDL</c> is not positive finite.
    /// </summary>
    public static double IntermediateLinearPwd(double tDL)
    {
        PtaDimensionlessBounds.TimePositive.Validate(tDL, nameof(tDL));

        // Example: tDL = 1 gives sqrt(π) ≈ 1.772.
        return Math.Sqrt(Math.PI * tDL);
    }

    /// <summary>
    /// Late-time radial-flow pressure <c>pwD = ½ (ln(4 tDL/0.25) − 0.5772156649015329)</c>.
    /// Throws when <c>tDL</c> is not positive finite.
    /// </summary>
    public static double LateIarfPwd(double tDL)
    {
        PtaDimensionlessBounds.TimePositive.Validate(tDL, nameof(tDL));

        // 4 tDL/0.25 equals 16 tDL. Example: tDL = 1 gives 0.5·(2.7726 − 0.5772) ≈ 1.098.
        return 0.5 * (Math.Log(4.0 * tDL / 0.25) - 0.5772156649015329);
    }

    /// <summary>
    /// Full geometry validator: <c>Lw</c> and <c>wellboreRadius</c> (see
    /// <see cref="ValidateLw(double,double)"/>), formation thickness <c>h</c> strictly greater than
    /// <c>2 rw</c>, and standoff <c>zw</c> strictly inside the formation with clearance
    /// <c>rw</c> from both boundaries (<c>rw &lt; zw &lt; h − rw</c>). Throws
    /// unless every value is finite and every constraint holds.
    /// </summary>
    public static void ValidateGeometry(double lwFt, double zwFt, double hFt, double wellboreRadiusFt)
    {
        // Radius and thickness are checked first so that a bad radius or thickness is reported
        // under its own name before the Lw check.
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(wellboreRadiusFt, nameof(wellboreRadiusFt));
        ReservoirLengthBounds.FormationThicknessPositive.Validate(hFt, nameof(hFt));

        ValidateLw(lwFt, wellboreRadiusFt);

        if (!double.IsFinite(hFt))
        {
            throw new ArgumentOutOfRangeException(nameof(hFt), hFt, "Formation thickness h must be a finite value greater than 2 r_w.");
        }

        // The negated comparison makes NaN throw as well. Example: rw = 0.25 ft needs h > 0.5 ft.
        if (!(hFt > 2.0 * wellboreRadiusFt))
        {
            throw new ArgumentOutOfRangeException(nameof(hFt), hFt, "Formation thickness h must exceed 2 r_w so the drainhole fits between top and bottom.");
        }

        ReservoirLengthBounds.DistancePositive.Validate(zwFt, nameof(zwFt));

        if (!double.IsFinite(zwFt))
        {
            throw new ArgumentOutOfRangeException(nameof(zwFt), zwFt, "Horizontal-well standoff zw must be a finite value strictly inside the formation.");
        }

        // Both bounds are strict. With h = 50 ft and rw = 0.25 ft, zw must lie in (0.25, 49.75)
        // ft, so the default 25 ft passes.
        if (!(zwFt > wellboreRadiusFt) || !(zwFt < hFt - wellboreRadiusFt))
        {
            throw new ArgumentOutOfRangeException(nameof(zwFt), zwFt, "Horizontal-well standoff zw must lie strictly inside the formation with clearance r_w from top and bottom (r_w < zw < h − r_w).");
        }
    }

    /// <summary>
    /// Closed-geometry fit guard against <see cref="ClosedRectangleGeometry"/>: <c>Lw/2</c> must be strictly
    /// less than both <c>Xw</c> and <c>Xe − Xw</c> so the wellbore is geometrically inside
    /// the rectangle. Throws on non-fitting boxes; never clamps.
    /// </summary>
    public static void ValidateBoxFit(double lwFt, ClosedRectangleGeometry geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);

        var lOver2 = HalfLength(lwFt);

        // Lw/2 > rw is the same condition as Lw > 2 rw, checked here against the rectangle's own
        // radius.
        if (!(lOver2 > geometry.Rw) || !double.IsFinite(lOver2))
        {
            throw new ArgumentOutOfRangeException(nameof(lwFt), lwFt, "Horizontal-well length Lw must be a finite value greater than 2 r_w.");
        }

        // Example: Lw = 1000 ft, Xw = 600 ft and Xe = 1000 ft give Xe − Xw = 400 ft. Since 500 is
        // not below 400, this throws.
        if (!(lOver2 < geometry.Xw) || !(lOver2 < geometry.Xe - geometry.Xw))
        {
            throw new ArgumentOutOfRangeException(nameof(lwFt), lwFt, "Horizontal well must lie strictly inside the closed rectangle (Lw/2 < Xw and Lw/2 < Xe − Xw).");
        }
    }

    public static void ValidateKind(HorizontalWellKind kind)
    {
        // This also rejects integers cast to HorizontalWellKind that match neither named value.
        if (kind != HorizontalWellKind.InfiniteReservoir && kind != HorizontalWellKind.FiniteReservoir)
        {
            throw new ArgumentOutOfRangeException(nameof(kind), kind, "Horizontal-well kind must be InfiniteReservoir or FiniteReservoir.");
        }
    }

    /// <summary>
    /// Strict geometric validator: <c>Lw</c> must be finite, positive, and greater than <c>2 rw</c>; <c>Lw</c> is
    /// the drainhole length. Throws plain
    /// <see cref="ArgumentOutOfRangeException"/> so the backend can fail before evaluating kernels.
    /// </summary>
    public static void ValidateLw(double lwFt, double wellboreRadiusFt)
    {
        ReservoirLengthBounds.DistancePositive.Validate(lwFt, nameof(lwFt));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(wellboreRadiusFt, nameof(wellboreRadiusFt));

        // The negated comparison makes NaN fail. Infinity passes the comparison and is caught by
        // the finite test.
        if (!(lwFt > 2.0 * wellboreRadiusFt) || !double.IsFinite(lwFt))
        {
            throw new ArgumentOutOfRangeException(nameof(lwFt), lwFt, "Horizontal-well length Lw must be a finite value greater than 2 r_w.");
        }
    }

    private static void ValidatePositiveFinite(double value, string name, string label)
    {
        // The same pattern makes NaN, zero, negatives and infinities all throw.
        if (!(value > 0.0) || !double.IsFinite(value))
        {
            throw new ArgumentOutOfRangeException(name, value, $"{label} must be a finite value greater than zero.");
        }
    }
}
