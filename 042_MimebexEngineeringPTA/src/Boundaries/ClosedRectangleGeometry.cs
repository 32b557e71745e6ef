using System;
using System.Collections.Generic;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PTA.Boundaries;

/// <summary>
/// Geometry of a rectangular reservoir: lengths along X and Y, the wellbore position
/// <c>(Xw, Yw)</c> and the wellbore radius. The geometry validates
/// <c>r_w &lt; Xw &lt; Xe − r_w</c> and its Y counterpart at construction, so only validated
/// geometries reach model code.
/// </summary>
public sealed class ClosedRectangleGeometry
{
    public ClosedRectangleGeometry(double xe, double ye, double xw, double yw, double rw)
    {
        // Finiteness of xe and ye is checked explicitly after the positivity bounds.
        ReservoirLengthBounds.DistancePositive.Validate(xe, nameof(xe));
        ReservoirLengthBounds.DistancePositive.Validate(ye, nameof(ye));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(rw, nameof(rw));
        if (!double.IsFinite(xe)) throw new ArgumentOutOfRangeException(nameof(xe), xe, "Box length Xe must be a finite value greater than zero.");
        if (!double.IsFinite(ye)) throw new ArgumentOutOfRangeException(nameof(ye), ye, "Box width Ye must be a finite value greater than zero.");
        // Runs before any property is assigned, so an instance only exists with the well inside
        // the box.
        EnsureWellInside(xe, ye, xw, yw, rw, nameof(xw), nameof(yw));
        Xe = xe;
        Ye = ye;
        Xw = xw;
        Yw = yw;
        Rw = rw;
    }

    /// <summary>Length of the rectangle along X.</summary>
    public double Xe { get; }

    /// <summary>Length of the rectangle along Y.</summary>
    public double Ye { get; }

    /// <summary>Wellbore X position, strictly inside <c>(r_w, Xe − r_w)</c>.</summary>
    public double Xw { get; }

    /// <summary>Wellbore Y position, strictly inside <c>(r_w, Ye − r_w)</c>.</summary>
    public double Yw { get; }

    /// <summary>Wellbore radius.</summary>
    public double Rw { get; }

    /// <summary>Interior area <c>A = Xe · Ye</c> in squared length.</summary>
    public double Area => Xe * Ye;

    /// <summary>
    /// Checks that a fracture of half-length <c>xf</c> along X fits inside the rectangle:
    /// <c>xf &gt; r_w</c>, <c>xf &lt; Xw</c> and <c>xf &lt; Xe − Xw</c>.
    /// </summary>
    public void EnsureFractureFits(double xf)
    {
        ReservoirLengthBounds.DistancePositive.Validate(xf, nameof(xf));
        // The negated comparison also rejects NaN, which fails every ordered comparison.
        if (!(xf > Rw) || !double.IsFinite(xf))
            throw new ArgumentOutOfRangeException(nameof(xf), xf, "Fracture half-length xf must be a finite value greater than the wellbore radius r_w.");
        // The fracture extends xf to each side of Xw along X, so both sides must fit before each X
        // wall.
        if (!(xf < Xw) || !(xf < Xe - Xw))
            throw new ArgumentOutOfRangeException(nameof(xf), xf, "Uniform-flux fracture must lie strictly inside the closed rectangle (xf < Xw and xf < Xe − Xw).");
    }

    /// <summary>
    /// Yields every image well centre of the rectangle image sum:
    /// <c>(±Xw + 2mXe, ±Yw + 2nYe)</c> for all <c>m, n ∈ [−mMax, mMax] × [−nMax, nMax]</c>
    /// in the order <c>(Xw + 2mXe, Yw + 2nYe), (2mXe − Xw, Yw + 2nYe),
    /// (Xw + 2mXe, 2nYe − Yw), (2mXe − Xw, 2nYe − Yw)</c>, skipping the well itself at
    /// <c>(m, n) = (0, 0)</c>. Yields exactly <c>4·(2mMax+1)·(2nMax+1) − 1</c> image centres.
    /// </summary>
    public IEnumerable<(double X, double Y)> ImageCentersExcludingWell(int mMax, int nMax)
    {
        // In an iterator, this check runs on the first MoveNext, not when the method is called.
        if (mMax < 0 || nMax < 0)
            throw new ArgumentOutOfRangeException(mMax < 0 ? nameof(mMax) : nameof(nMax), "Image index bound must be non-negative.");
        for (int m = -mMax; m <= mMax; m++)
        {
            double twoMxe = 2 * m * Xe;
            for (int n = -nMax; n <= nMax; n++)
            {
                double twoNye = 2 * n * Ye;
                // For mMax = nMax = 1 this yields 4·9 − 1 = 35 centres.
                if (m != 0 || n != 0)
                    yield return (twoMxe + Xw, twoNye + Yw);
                yield return (twoMxe - Xw, twoNye + Yw);
                yield return (twoMxe + Xw, twoNye - Yw);
                yield return (twoMxe - Xw, twoNye - Yw);
            }
        }
    }

    internal static void EnsureWellInside(double xe, double ye, double xw, double yw, double rw, string xwName, string ywName)
    {
        ReservoirLengthBounds.DistancePositive.Validate(xw, nameof(xw));
        ReservoirLengthBounds.DistancePositive.Validate(yw, nameof(yw));
        if (!double.IsFinite(xw))
            throw new ArgumentOutOfRangeException(xwName, xw, "Well Xw must be a finite value inside the box.");
        if (!double.IsFinite(yw))
            throw new ArgumentOutOfRangeException(ywName, yw, "Well Yw must be a finite value inside the box.");
        // Written as negated comparisons so NaN fails them and is rejected.
        if (!(xw > rw) || !(xw < xe - rw))
            throw new ArgumentOutOfRangeException(xwName, xw, "Well Xw must lie strictly inside the box with clearance r_w from each X wall (r_w < Xw < Xe − r_w).");
        if (!(yw > rw) || !(yw < ye - rw))
            throw new ArgumentOutOfRangeException(ywName, yw, "Well Yw must lie strictly inside the box with clearance r_w from each Y wall (r_w < Yw < Ye − r_w).");
    }
}
