/*
 * Computes the pressure effect of a closed rectangular boundary around a well, both in real time
 * (delegated to OuterBoundaries) and as a Laplace-space correction added to the infinite-acting
 * storage-and-skin solution. With σ = s·A/Rw², values at or above the switch use a K₀ image-well
 * sum whose index range is set by a distance cutoff. Smaller σ use a truncated cosine series plus
 * a quadratic offset. The offset's value, slope and curvature come from finite differences of the
 * image-minus-series gap just above the switch, and are cached per thread for the last geometry
 * used.
 */
using System;
using MathNet.Numerics;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.MathFunctions;

namespace Mimebex.Engineering.PTA.Boundaries;

/// <summary>
/// Closed (no-flow) rectangular reservoir boundary with the wellbore at (Xw, Yw) and an
/// arbitrary aspect ratio Xe/Ye. Carries the rectangle dimensions plus the wellbore radius.
/// </summary>
/// <remarks>
/// In Laplace space the boundary correction is evaluated either as an image-well sum of
/// <c>K₀</c> terms (images at <c>(±Xw + 2mXe, ±Yw + 2nYe)</c>, excluding the well itself) or,
/// for small <c>σ = s·A/R_w²</c>, as a cosine series plus a cached offset that joins the two
/// branches at the switch point.
/// </remarks>
public sealed class ClosedRectangleBoundary : BoundaryBase
{
    /// <summary>
    /// Value of <c>σ</c> at or above which the image sum is used instead of the series.
    /// </summary>
    public const double LaplaceSwitchSigma = 0.05;

    /// <summary>
    /// Argument of <c>K₀</c> beyond which image terms are dropped.
    /// </summary>
    public const double LaplaceImageCutoff = 30;

    /// <summary>
    /// Largest allowed |m| or |n| in the image sum; a larger bound throws
    /// ImageBudgetExceededException instead of running an oversized double loop.
    /// </summary>
    private const int MaxLaplaceImageIndex = 131072;

    // Per-thread one-entry cache of the series offset coefficients, keyed by geometry only.
    [ThreadStatic] private static OffsetEntry? t_offset;

    public ClosedRectangleBoundary(double rw, double xe, double ye, double xw, double yw)
        : this(new ClosedRectangleGeometry(xe, ye, xw, yw, rw)) { }

    public ClosedRectangleBoundary(ClosedRectangleGeometry geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        Geometry = geometry;
    }

    public override string Name => "ClosedRectangle";

    /// <summary>
    /// Dimensions of the rectangular reservoir.
    /// </summary>
    public ClosedRectangleGeometry Geometry { get; }

    public double Xe => Geometry.Xe;
    public double Ye => Geometry.Ye;
    public double Xw => Geometry.Xw;
    public double Yw => Geometry.Yw;
    public double Area => Geometry.Area;

    public override double PwDb(double td)
        => OuterBoundaries.PwDbClosedRectangle(td, Geometry);

    /// <summary>
    /// Laplace-space wellbore pressure: the infinite-acting solution with storage and skin
    /// plus the rectangle boundary correction from <see cref="BoundaryInLaplaceSpace"/>.
    /// </summary>
    public static double PwdInLaplaceSpace(double s, double cd, double skinFactor, ClosedRectangleGeometry geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        PtaDimensionlessBounds.LaplaceS.Validate(s, nameof(s));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        return InfiniteHomogeneousReservoir.PwdRinLaplaceSpace(s, cd, skinFactor)
            + BoundaryInLaplaceSpace(s, geometry);
    }

    /// <summary>
    /// Laplace-space boundary correction. Uses the image sum for
    /// <c>σ ≥ <see cref="LaplaceSwitchSigma"/></c>; otherwise the series with its offset,
    /// scaled by <c>A/R_w²</c>.
    /// </summary>
    internal static double BoundaryInLaplaceSpace(double s, ClosedRectangleGeometry geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);

        // epsilon = Rw²/A, so sigma = s·A/Rw²; e.g. Rw = 0.1 and A = 100 give epsilon = 1e-4, and
        // s = 1e-5 maps to sigma = 0.1, which takes the image branch.
        double epsilon = geometry.Rw * geometry.Rw / geometry.Area;
        double sigma = s / epsilon;

        // The series branch works in sigma units and RegimeGap scales the image result by epsilon
        // to match, so dividing by epsilon returns the series result to the s scale of the image
        // branch.
        return sigma >= LaplaceSwitchSigma
            ? ImageInLaplaceSpace(s, geometry)
            : (SeriesTransform(sigma, geometry) + SeriesOffset(sigma, geometry)) / epsilon;
    }

    internal static double ImageInLaplaceSpace(double s, ClosedRectangleGeometry geometry)
    {
        double sqrtS = Math.Sqrt(s);
        // The K₀ argument is r·√s/Rw, so images farther than 30·Rw/√s contribute nothing; small s
        // widens this radius and raises the image count.
        double cutoff = LaplaceImageCutoff * geometry.Rw / sqrtS;
        // Example: cutoff 100, Xe 50, Xw 25 gives floor((100 + 50)/100) = 1, so m runs from −1 to
        // 1.
        int mBound = IndexBound(cutoff, geometry.Xe, geometry.Xw);
        int nBound = IndexBound(cutoff, geometry.Ye, geometry.Yw);
        if (mBound > MaxLaplaceImageIndex || nBound > MaxLaplaceImageIndex)
        {
            throw new ImageBudgetExceededException("s", Math.Max(mBound, nBound), MaxLaplaceImageIndex);
        }

        double sum = 0;
        // Each (m, n) pair adds four images, with dx and dy measured from the well; the same-sign
        // term at (0, 0) is the well itself and is skipped.
        for (int m = -mBound; m <= mBound; m++)
        {
            double xSum = 2 * m * geometry.Xe;
            double xDiff = xSum - 2 * geometry.Xw;
            for (int n = -nBound; n <= nBound; n++)
            {
                double ySum = 2 * n * geometry.Ye;
                double yDiff = ySum - 2 * geometry.Yw;
                if (m != 0 || n != 0)
                    sum += ImageTerm(xSum, ySum, geometry.Rw, sqrtS);
                sum += ImageTerm(xDiff, ySum, geometry.Rw, sqrtS);
                sum += ImageTerm(xSum, yDiff, geometry.Rw, sqrtS);
                sum += ImageTerm(xDiff, yDiff, geometry.Rw, sqrtS);
            }
        }
        // The K₀ sum is divided by s, as in the Laplace-space line-source solution at constant
        // rate.
        return sum / s;
    }

    /// <summary>
    /// Always takes the series branch regardless of sigma, and takes sigma rather than s.
    /// </summary>
    internal static double SeriesInLaplaceSpace(double sigma, ClosedRectangleGeometry geometry)
    {
        double epsilon = geometry.Rw * geometry.Rw / geometry.Area;
        return (SeriesTransform(sigma, geometry) + SeriesOffset(sigma, geometry)) / epsilon;
    }

    private static int IndexBound(double radius, double length, double offset)
    {
        double raw = (radius + 2 * offset) / (2 * length);
        // Non-finite or negative ratios give an empty range; ratios past int.MaxValue are clamped
        // so the budget check throws instead of the cast overflowing.
        if (!double.IsFinite(raw) || raw < 0) return 0;
        if (raw >= int.MaxValue) return int.MaxValue;
        return (int)Math.Floor(raw);
    }

    private static double ImageTerm(double dx, double dy, double rw, double sqrtS)
    {
        double r2 = dx * dx + dy * dy;
        // Coincident or non-finite distances contribute zero.
        if (r2 <= 0 || !double.IsFinite(r2)) return 0;
        double z = Math.Sqrt(r2) / rw * sqrtS;
        if (z > LaplaceImageCutoff || !double.IsFinite(z)) return 0;
        return SpecialFunctions.BesselK0(z);
    }

    private static double SeriesTransform(double sigma, ClosedRectangleGeometry geometry)
    {
        const double piSquared = Math.PI * Math.PI;
        const double twoPi = 2 * Math.PI;
        double rw = geometry.Rw;
        double a = geometry.Ye / geometry.Xe;
        double b = geometry.Xe / geometry.Ye;
        // The argument is the fixed value LaplaceSwitchSigma·A/Rw², so baseEi depends only on
        // geometry, not on sigma.
        double baseEi = OuterBoundaries.ClosedRectangleImage(LaplaceSwitchSigma * (geometry.Area / (rw * rw)), geometry);

        // The bound keeps π²λ²a·0.05 near 40; e.g. a = 1 gives √(40/(9.87·0.05)) ≈ 9.0, rounded up
        // to 10. Pairs whose combined exponent still exceeds 40 are skipped below.
        int lambdaMax = (int)Math.Ceiling(Math.Sqrt(40 / (piSquared * LaplaceSwitchSigma * a)));
        int muMax = (int)Math.Ceiling(Math.Sqrt(40 / (piSquared * LaplaceSwitchSigma * b)));
        double exp1 = Math.Exp(-sigma * LaplaceSwitchSigma);

        double sum = 0;
        for (int lambda = 0; lambda <= lambdaMax; lambda++)
        {
            // Weight 1 for λ = 0, otherwise 2cos²(πλXw/Xe); c3 follows the same rule along Y.
            double c1 = lambda == 0 ? 1 : 2 * Math.Pow(Math.Cos(Math.PI * lambda * geometry.Xw / geometry.Xe), 2);
            for (int mu = 0; mu <= muMax; mu++)
            {
                // The (0, 0) mode is left out of the sum; the closed-form terms in the return line
                // are added separately.
                if (lambda == 0 && mu == 0) continue;
                double c2 = piSquared * ((double)lambda * lambda * a + (double)mu * mu * b);
                if (c2 * LaplaceSwitchSigma > 40) continue;
                double c3 = mu == 0 ? 1 : 2 * Math.Pow(Math.Cos(Math.PI * mu * geometry.Yw / geometry.Ye), 2);
                double exp2 = Math.Exp(-c2 * LaplaceSwitchSigma);
                double term = (exp2 * exp1 / sigma - exp2 * exp2 / (sigma + c2)) / c2;
                sum += twoPi * c1 * c3 * term;
            }
        }

        double qExp = ExponentialIntegral.Evaluate(-sigma * LaplaceSwitchSigma);
        return baseEi * exp1 / sigma + twoPi * exp1 / (sigma * sigma) + 0.5 * qExp / sigma + sum;
    }

    private static double SeriesOffset(double sigma, ClosedRectangleGeometry geometry)
    {
        OffsetEntry entry = OffsetEntryFor(geometry);
        // In the series branch delta is negative, so the quadratic extrapolates the gap downward
        // from the switch point, where it equals the image-minus-series difference and joins the
        // two branches.
        double delta = sigma - LaplaceSwitchSigma;
        return entry.Value + entry.Slope * delta + 0.5 * entry.Curvature * delta * delta;
    }

    private static OffsetEntry OffsetEntryFor(ClosedRectangleGeometry geometry)
    {
        // Only one entry per thread is kept, so alternating geometries recompute the coefficients
        // each time; matching is by exact equality of all five values, not by reference.
        OffsetEntry? cached = t_offset;
        if (cached is { } c && c.Matches(geometry)) return c;
        var (value, slope, curvature) = OffsetCoefficients(geometry);
        var fresh = new OffsetEntry(geometry, value, slope, curvature);
        t_offset = fresh;
        return fresh;
    }

    private static (double Value, double Slope, double Curvature) OffsetCoefficients(ClosedRectangleGeometry geometry)
    {
        // Step of 0.0025; the gap is sampled at sigma = 0.05, 0.0525 and 0.055, giving a forward
        // first difference and a forward second difference.
        const double dEps = LaplaceSwitchSigma * LaplaceSwitchSigma;
        double epsilon = geometry.Rw * geometry.Rw / geometry.Area;
        double v = RegimeGap(LaplaceSwitchSigma, geometry, epsilon);
        double vPlus = RegimeGap(LaplaceSwitchSigma + dEps, geometry, epsilon);
        double vPlus2 = RegimeGap(LaplaceSwitchSigma + 2 * dEps, geometry, epsilon);
        double v1 = (vPlus - v) / dEps;
        double v2 = (vPlus2 - 2 * vPlus + v) / (dEps * dEps);
        return (v, v1, v2);
    }

    private static double RegimeGap(double sigma, ClosedRectangleGeometry geometry, double epsilon)
    {
        // sigma·epsilon recovers s for the image sum, and multiplying by epsilon puts the result
        // on the same scale as SeriesTransform.
        double image = ImageInLaplaceSpace(sigma * epsilon, geometry) * epsilon;
        double series = SeriesTransform(sigma, geometry);
        return image - series;
    }

    /// <summary>
    /// Copies the five geometry values so a cached entry matches any geometry with equal
    /// dimensions.
    /// </summary>
    private readonly struct OffsetEntry
    {
        public OffsetEntry(ClosedRectangleGeometry geometry, double value, double slope, double curvature)
        {
            Xe = geometry.Xe;
            Ye = geometry.Ye;
            Xw = geometry.Xw;
            Yw = geometry.Yw;
            Rw = geometry.Rw;
            Value = value;
            Slope = slope;
            Curvature = curvature;
        }

        public double Xe { get; }
        public double Ye { get; }
        public double Xw { get; }
        public double Yw { get; }
        public double Rw { get; }
        public double Value { get; }
        public double Slope { get; }
        public double Curvature { get; }

        public bool Matches(ClosedRectangleGeometry geometry)
            => Xe == geometry.Xe && Ye == geometry.Ye && Xw == geometry.Xw && Yw == geometry.Yw && Rw == geometry.Rw;
    }
}
