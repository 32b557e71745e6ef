using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Boundaries;

namespace Mimebex.Engineering.PTA.MathFunctions;

/// <summary>
/// Boundary increments PwDb(tD) of the image-well method: the drop the image wells add at the
/// well, to be added to the infinite-acting solution. Every image is a line source
/// <c>±½·Ei(−d²/(4·tD))</c> at dimensionless distance d (in wellbore radii); an image of a
/// sealing boundary adds to the drop, one of a constant-pressure boundary takes away from it.
/// For a boundary at dimensionless distance LD the image sits at 2·LD, so its argument is LD²/tD.
/// </summary>
public static class OuterBoundaries
{
    /// <summary>Image terms whose Ei argument exceeds this are below e^−40 and are left out.</summary>
    private const double ArgumentCutoff = 40.0;

    /// <summary>Cap on the image centres one closed-rectangle evaluation may visit.</summary>
    private const int ClosedRectangleImageBudget = 5_000_000;

    /// <summary>Cap on the image index k of the parallel-faults sum.</summary>
    private const int ParallelImageIndexBudget = 1_048_576;

    /// <summary>Single sealing fault: one producing image, <c>−½·Ei(−LD²/tD)</c>.</summary>
    public static double PwDbLinearSealingFault(double td, double ld)
    {
        ValidateTimeAndDistance(td, ld, nameof(ld));
        return Image(ld * ld, td);
    }

    /// <summary>Single constant-pressure boundary: one injecting image, <c>+½·Ei(−LD²/tD)</c>.</summary>
    public static double PwDbLinearConstantPressure(double td, double ld)
    {
        ValidateTimeAndDistance(td, ld, nameof(ld));
        return -Image(ld * ld, td);
    }

    /// <summary>
    /// Two perpendicular sealing faults: images across each fault and one in the corner, all
    /// producing.
    /// </summary>
    public static double PwDbPerpendicularSealingFaults(double td, double ld1, double ld2)
    {
        ValidateTimeAndDistance(td, ld1, nameof(ld1));
        PtaDimensionlessBounds.DistancePositive.Validate(ld2, nameof(ld2));
        return Image(ld1 * ld1, td) + Image(ld2 * ld2, td) + Image(ld1 * ld1 + ld2 * ld2, td);
    }

    /// <summary>
    /// Two perpendicular constant-pressure boundaries: the two images across the boundaries
    /// inject, and the corner image, reflected twice, produces.
    /// </summary>
    public static double PwDbPerpendicularConstantPressures(double td, double ld1, double ld2)
    {
        ValidateTimeAndDistance(td, ld1, nameof(ld1));
        PtaDimensionlessBounds.DistancePositive.Validate(ld2, nameof(ld2));
        return -Image(ld1 * ld1, td) - Image(ld2 * ld2, td) + Image(ld1 * ld1 + ld2 * ld2, td);
    }

    /// <summary>
    /// Sealing fault at LD1 perpendicular to a constant-pressure boundary at LD2: the fault image
    /// produces, the constant-pressure image injects, and the corner image (the fault image
    /// reflected across the constant-pressure boundary) injects.
    /// </summary>
    public static double PwDbPerpendicularMixedBoundaries(double td, double ld1, double ld2)
    {
        ValidateTimeAndDistance(td, ld1, nameof(ld1));
        PtaDimensionlessBounds.DistancePositive.Validate(ld2, nameof(ld2));
        return Image(ld1 * ld1, td) - Image(ld2 * ld2, td) - Image(ld1 * ld1 + ld2 * ld2, td);
    }

    /// <summary>
    /// Two parallel sealing faults at LD1 and LD2 on either side of the well (channel width
    /// W = LD1 + LD2): images at 2kW on both sides for k ≥ 1, and at 2LD1 + 2kW and 2LD2 + 2kW
    /// for k ≥ 0, all producing. Terms past the e^−40 cutoff are left out.
    /// </summary>
    public static double PwDbParallelSealingFaults(double td, double ld1, double ld2)
    {
        ValidateTimeAndDistance(td, ld1, nameof(ld1));
        PtaDimensionlessBounds.DistancePositive.Validate(ld2, nameof(ld2));

        double width = ld1 + ld2;
        // The farthest image still inside the cutoff lies at d = √(160·tD).
        double reach = Math.Sqrt(4.0 * ArgumentCutoff * td);
        double bound = Math.Ceiling(reach / (2.0 * width)) + 1.0;
        if (!(bound <= ParallelImageIndexBudget))
            throw new ImageBudgetExceededException(nameof(td), bound, ParallelImageIndexBudget);
        int nMax = (int)bound;

        // Equal fault distances give equal terms for the two second-family images of one k; the
        // memo hands the first one back for the second.
        ParallelSealingFaultsMemo memo = ParallelSealingFaultsMemo.Rent(nMax);
        try
        {
            double sum = 0.0;
            for (int k = 0; k <= nMax; k++)
            {
                double twoKW = 2.0 * k * width;
                if (k > 0)
                    sum += 2.0 * Image(0.25 * twoKW * twoKW, td);

                double d1 = 2.0 * ld1 + twoKW;
                double a1 = 0.25 * d1 * d1;
                double t1 = Image(a1, td);
                memo.Store(-k, BitConverter.DoubleToInt64Bits(a1), t1);

                double d2 = 2.0 * ld2 + twoKW;
                double a2 = 0.25 * d2 * d2;
                if (!memo.TryTake(-k, BitConverter.DoubleToInt64Bits(a2), out double t2))
                    t2 = Image(a2, td);
                sum += t1 + t2;

                // Every later image is farther than all three of this k.
                if (twoKW * twoKW / (4.0 * td) > ArgumentCutoff && a1 / td > ArgumentCutoff && a2 / td > ArgumentCutoff)
                    break;
            }
            return sum;
        }
        finally
        {
            memo.Return();
        }
    }

    /// <summary>
    /// Closed rectangle: the sum over every image centre <c>(±Xw + 2mXe, ±Yw + 2nYe)</c> but the
    /// well's own of <c>−½·Ei(−d²/(4·tD))</c>, d in wellbore radii. Validated entry point of
    /// <see cref="ClosedRectangleImage"/>.
    /// </summary>
    public static double PwDbClosedRectangle(double td, ClosedRectangleGeometry geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        return ClosedRectangleImage(td, geometry);
    }

    /// <summary>
    /// The closed-rectangle image sum at tD. Images farther than the e^−40 cutoff are left out;
    /// the count of image centres visited is capped.
    /// </summary>
    public static double ClosedRectangleImage(double td, ClosedRectangleGeometry geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        // Reach in feet of the farthest image inside the cutoff.
        double reach = geometry.Rw * Math.Sqrt(4.0 * ArgumentCutoff * td);
        double mBound = Math.Ceiling((reach + 2.0 * geometry.Xw) / (2.0 * geometry.Xe));
        double nBound = Math.Ceiling((reach + 2.0 * geometry.Yw) / (2.0 * geometry.Ye));
        double work = 4.0 * (2.0 * mBound + 1.0) * (2.0 * nBound + 1.0) - 1.0;
        if (!double.IsFinite(work) || work > ClosedRectangleImageBudget)
            throw ImageBudgetExceededException.ForWorkBudget(nameof(td), work, ClosedRectangleImageBudget);

        int mMax = (int)mBound;
        int nMax = (int)nBound;
        // Symmetric placements repeat the same distances, so terms are cached by argument.
        LineSourceTermTable terms = LineSourceTermTable.Rent(mMax, nMax);
        try
        {
            double rw2 = geometry.Rw * geometry.Rw;
            double sum = 0.0;
            foreach ((double x, double y) in geometry.ImageCentersExcludingWell(mMax, nMax))
            {
                double dx = x - geometry.Xw;
                double dy = y - geometry.Yw;
                double argument = (dx * dx + dy * dy) / (rw2 * 4.0 * td);
                if (argument > ArgumentCutoff || !double.IsFinite(argument)) continue;
                sum += terms.Term(argument);
            }
            return sum;
        }
        finally
        {
            terms.Return();
        }
    }

    /// <summary>Producing image term <c>−½·Ei(−a/tD)</c> for the squared half-distance a = (d/2)².</summary>
    private static double Image(double halfDistanceSquared, double td)
    {
        double argument = halfDistanceSquared / td;
        if (argument > ArgumentCutoff) return 0.0;
        return -0.5 * ExponentialIntegral.Evaluate(-argument);
    }

    private static void ValidateTimeAndDistance(double td, double ld, string name)
    {
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.DistancePositive.Validate(ld, name);
    }
}
