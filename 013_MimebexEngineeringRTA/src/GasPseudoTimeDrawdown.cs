/*
 * Estimates contacted gas in place from a production history by searching over candidate OGIP
 * values, then keeps the answer only if a 95% F-test shows it beats the supplied straight-line
 * OGIP. TryFit runs two stages. TryMinimize checks the inputs, tests identifiability once at the
 * straight-line pressures, scans a log-spaced grid and refines the interior minimum by
 * golden-section search. ResolvedAgainstTheStraightLine then re-scores both values and compares
 * them. Every candidate is scored by DrawdownResidual, which solves the material balance sample by
 * sample and feeds each solved pressure into the next solve. All methods are static and share no
 * state; rates and flowing pseudopressures are indexed by the cumulative array's positions, so
 * they must be at least as long.
 */
using System;
using System.Collections.Generic;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Gas;
using Mimebex.Numerics;

namespace Mimebex.Engineering.RTA;

// Real-gas pseudo-time drawdown estimate of contacted OGIP.
//
// Each candidate OGIP is scored by replaying the material balance to average pressures, building the
// pseudopressure derivative and curvature columns at those pressures, and taking the least-squares
// residual of the rate-normalised drawdown on those columns.  A candidate is accepted only when it fits
// clearly better than the straight-line OGIP.
internal static class GasPseudoTimeDrawdown
{
    internal const int ParameterCount = 4;
    /// <summary>
    /// Fewer samples than this fail TryMinimize and Identified before any pressure is solved.
    /// </summary>
    internal const int MinimumSamples = 5;

    // A series whose pressures barely move relative to their mean is not identifiable.
    internal const double MinimumPressureSpread = 0.001;

    /// <summary>
    /// Ceiling on ConditionNumber, which is sqrt((1+r)/(1−r)); a value of 10 matches an absolute
    /// correlation of 99/101, about 0.98, between the centred columns. Above it the curvature
    /// column is dropped, but the candidate is not rejected.
    /// </summary>
    internal const double MaximumConditionNumber = 10d;

    // Relative rms variation below which a column is treated as constant.
    internal const double MinimumColumnVariation = 1e-4;

    /// <summary>
    /// Ratio between neighbouring coarse-grid OGIPs; over the thousandfold bracket this gives
    /// ceil(6.9077/0.02956)+1 = 235 points.
    /// </summary>
    private const double CoarseStep = 1.03;
    /// <summary>
    /// Ratio for the fine grid between half and double the straight-line OGIP; ln 4 / ln 1.005 ≈
    /// 277.96 gives 279 points.
    /// </summary>
    private const double FineStep = 1.005;
    /// <summary>
    /// Golden-section search stops once the bracket is narrower than this fraction of max(1,
    /// |right|).
    /// </summary>
    private const double RelativeBracket = 1e-12;

    // Below this the two columns are treated as collinear in the affine fit.
    private const double Collinear = 1e-12;

    /// <summary>
    /// Returns true with the regression OGIP only when the search succeeds and the significance
    /// test accepts its improvement over the straight-line OGIP.
    /// </summary>
    internal static bool TryFit(
        double[] cumulative,                       // rate-averaged, MSCF
        double[] rates,                            // rate_i, MSCF/day
        double[] flowingPseudopressure,            // psi^2/cP
        double initialPressure,                    // psi
        double initialZ,                           // dimensionless
        double straightLineOgip,                   // MSCF
        GasPvtSurface surface,
        out double contactedOgip)
    {
        if (!TryMinimize(cumulative, rates, flowingPseudopressure, initialPressure, initialZ,
                         straightLineOgip, surface, out contactedOgip))
        {
            return false;
        }

        // The second stage computes the residual at both OGIPs again, so each call solves the
        // material balance twice more.
        if (!ResolvedAgainstTheStraightLine(cumulative, rates, flowingPseudopressure, initialPressure,
                                            initialZ, straightLineOgip, contactedOgip, surface))
        {
            // A value the test rejected is cleared, so it is not handed back through the out
            // parameter.
            contactedOgip = 0d;

            return false;
        }

        return true;
    }

    /// <summary>
    /// Finds the OGIP with the smallest drawdown residual that lies strictly inside (1.0001·max Gp,
    /// 1000·max Gp). Returns false when the data, the identifiability test or the location of the
    /// minimum rule the estimate out.
    /// </summary>
    private static bool TryMinimize(
        double[] cumulative,
        double[] rates,
        double[] flowingPseudopressure,
        double initialPressure,
        double initialZ,
        double straightLineOgip,
        GasPvtSurface surface,
        out double contactedOgip)
    {
        // Set first so every early return leaves a defined value.
        contactedOgip = 0d;

        if (cumulative.Length < MinimumSamples)
        {
            return false;
        }

        // The largest cumulative, not the last one, sets the lower bound, because every
        // cumulative/OGIP fraction must stay below one.
        double largestCumulative = 0d;

        for (int i = 0; i < cumulative.Length; i++)
        {
            if (cumulative[i] > largestCumulative)
            {
                largestCumulative = cumulative[i];
            }
        }

        // The negated comparisons also reject NaN. The straight-line OGIP must exceed every
        // cumulative, or its own material-balance pressures cannot be solved.
        if (!(largestCumulative > 0d) || !double.IsFinite(straightLineOgip) || !(straightLineOgip > largestCumulative))
        {
            return false;
        }

        // Identifiability is tested once, at the pressures the straight-line OGIP produces.
        if (!TryPressures(cumulative, initialPressure, initialZ, straightLineOgip, surface,
                          out double[] suppliedPressures)
            || !Identified(suppliedPressures, rates, flowingPseudopressure, surface))
        {
            return false;
        }

        // The bracket runs from just above the largest cumulative production to a thousand times it.
        double lower = largestCumulative * 1.0001;
        // Dividing by MinimumPressureSpread (0.001) gives the factor of 1000; for example, a max
        // Gp of 2,000 MSCF gives a bracket from 2,000.2 to 2,000,000 MSCF.
        double upper = largestCumulative / MinimumPressureSpread;

        if (!(upper > lower))
        {
            return false;
        }

        // Holds (OGIP, residual) pairs from both scans. An infinite residual marks a candidate
        // whose pressures or pseudopressures could not be evaluated.
        var grid = new List<(double Ogip, double Residual)>();

        Scan(grid, lower, upper, CoarseStep, Objective);

        // The fine grid is clipped to the coarse bracket, and it is skipped if clipping leaves no
        // width.
        double refinementLower = Math.Max(lower, straightLineOgip / 2d);
        double refinementUpper = Math.Min(upper, straightLineOgip * 2d);

        if (refinementUpper > refinementLower)
        {
            Scan(grid, refinementLower, refinementUpper, FineStep, Objective);
        }

        // Sorting interleaves the two scans, so a winner's neighbours are the nearest evaluated
        // OGIPs on each side; the bracketing below relies on this.
        grid.Sort(static (x, y) => x.Ogip.CompareTo(y.Ogip));

        int best = 0;

        // The strict less-than keeps the lowest OGIP among tied residuals, and every infinite
        // residual loses to any finite one.
        for (int i = 1; i < grid.Count; i++)
        {
            if (grid[i].Residual < grid[best].Residual)
            {
                best = i;
            }
        }

        // A minimum on the edge of the grid is not bracketed.
        if (!double.IsFinite(grid[best].Residual) || best == 0 || best == grid.Count - 1)
        {
            return false;
        }

        // The refinement is confined to the two cells bracketing the grid's own winner.
        double left = grid[best - 1].Ogip;
        double right = grid[best + 1].Ogip;

        // Golden-section search assumes a single minimum between the neighbours. If it lands on a
        // worse point, the comparison below catches it.
        double refined = Golden(left, right, Objective);

        // The refinement is accepted only if it confirms or improves on the grid's own winner.
        double refinedResidual = Objective(refined);

        // If the refined point scores worse, the grid's own OGIP is kept instead.
        contactedOgip = refinedResidual <= grid[best].Residual ? refined : grid[best].Ogip;

        // Also rejects a NaN from the refinement, or a result at or beyond either end of the
        // bracket.
        return double.IsFinite(contactedOgip) && contactedOgip > lower && contactedOgip < upper;

        // Captures the inputs, so Scan and Golden see a function of OGIP alone.
        double Objective(double ogip)
            => DrawdownResidual(
                cumulative, rates, flowingPseudopressure, initialPressure, initialZ, ogip, surface);
    }

    /// <summary>
    /// Applies the same conditioning test as Identified to columns the caller has already built.
    /// Unequal lengths, or fewer than two rows, return false instead of throwing.
    /// </summary>
    internal static bool SlopeColumnsAreConditioned(double[] derivative, double[] curvatureTimesRate)
    {
        ArgumentNullException.ThrowIfNull(derivative);
        ArgumentNullException.ThrowIfNull(curvatureTimesRate);

        if (derivative.Length != curvatureTimesRate.Length || derivative.Length < 2)
        {
            return false;
        }

        return ConditionNumber(derivative, curvatureTimesRate) <= MaximumConditionNumber;
    }

    // Whether the design is numerically well posed: the pressures must spread, at least one slope
    // column must vary, and the two slope columns must not be ill conditioned together.
    private static bool Identified(
        double[] pressure,
        double[] rates,
        double[] flowingPseudopressure,
        GasPvtSurface surface)
    {
        // Pressure spread is checked first, because a near-constant pressure also makes the
        // derivative column, a function of pressure alone, near-constant.
        if (pressure.Length < MinimumSamples || !PressureSpreads(pressure))
        {
            return false;
        }

        if (!TryDesign(
                pressure,
                rates,
                flowingPseudopressure,
                surface,
                out double[] derivative,
                out double[] curvatureTimesRate,
                out _,
                out bool firstColumn,
                out bool secondColumn))
        {
            return false;
        }

        // For an ill-conditioned pair, the derivative column is kept and the curvature column is
        // dropped.
        if (firstColumn && secondColumn
            && ConditionNumber(derivative, curvatureTimesRate) > MaximumConditionNumber)
        {
            secondColumn = false;
        }

        if (!firstColumn && !secondColumn)
        {
            return false;
        }

        // live counts the usable slope columns; with the minimum of five samples and two columns,
        // 5 > 4 passes.
        int live = (firstColumn ? 1 : 0) + (secondColumn ? 1 : 0);

        return pressure.Length > 2 + live;
    }

    // Golden-section search for the minimum of the objective on [left, right].
    private static double Golden(double left, double right, Func<double, double> objective)
    {
        // Inverse golden ratio: the interior points sit at 38.2% and 61.8% of the bracket. Each
        // step reuses one of them, so only one new objective evaluation is needed per step.
        const double Phi = 0.6180339887498949;

        double a = right - Phi * (right - left);
        double b = left + Phi * (right - left);
        double fa = objective(a);
        double fb = objective(b);

        // Each step shrinks the bracket by a factor of 0.618. The width tolerance normally ends
        // the loop first, since 0.618^80 is about 2e-17.
        for (int i = 0; i < 80 && right - left > RelativeBracket * Math.Max(1d, Math.Abs(right)); i++)
        {
            // Ties go to the else branch, which keeps the right-hand section.
            if (fa < fb)
            {
                right = b;
                b = a;
                fb = fa;
                a = right - Phi * (right - left);
                fa = objective(a);
            }
            else
            {
                left = a;
                a = b;
                fa = fb;
                b = left + Phi * (right - left);
                fb = objective(b);
            }
        }

        // Returns the better of the two interior points, preferring a on ties; the endpoints
        // themselves are never evaluated.
        return fa <= fb ? a : b;
    }

    /// <summary>
    /// Appends to target without clearing it. The points are evenly spaced in ln(OGIP) from 'from'
    /// to 'to' inclusive, so consecutive OGIPs differ by about the given ratio. Both ends must be
    /// positive for the logarithms.
    /// </summary>
    private static void Scan(
        List<(double Ogip, double Residual)> target,
        double from,
        double to,
        double step,
        Func<double, double> objective)
    {
        double logFrom = Math.Log(from);
        double logTo = Math.Log(to);
        // Number of ratio steps plus one, kept to at least 3 and, below, to at most 600; for
        // example, 1,000 to 4,000 with ratio 1.005 gives ceil(277.96)+1 = 279.
        int count = Math.Max(3, (int)Math.Ceiling((logTo - logFrom) / Math.Log(step)) + 1);

        if (count > 600)
        {
            count = 600;
        }

        for (int i = 0; i < count; i++)
        {
            // Dividing by count−1 puts the last point on 'to', up to rounding, so the actual
            // spacing can be slightly finer than the requested ratio.
            double ogip = Math.Exp(logFrom + (logTo - logFrom) * i / (count - 1));

            target.Add((ogip, objective(ogip)));
        }
    }

    /// <summary>
    /// Range over mean must reach 0.001. Pressures of 3,000 to 3,002 psi give 2/3,001 ≈ 0.00067 and
    /// fail; a non-positive mean also fails.
    /// </summary>
    private static bool PressureSpreads(double[] pressure)
    {
        double least = double.PositiveInfinity;
        double greatest = double.NegativeInfinity;
        double sum = 0d;

        for (int i = 0; i < pressure.Length; i++)
        {
            if (pressure[i] < least)
            {
                least = pressure[i];
            }

            if (pressure[i] > greatest)
            {
                greatest = pressure[i];
            }

            sum += pressure[i];
        }

        double mean = sum / pressure.Length;

        return mean > 0d && (greatest - least) / mean >= MinimumPressureSpread;
    }

    // Average reservoir pressures from the material balance p/z = (pi/zi)(1 - Gp/G) at the given OGIP.
    private static bool TryPressures(
        double[] cumulative,
        double initialPressure,
        double initialZ,
        double contactedOgip,
        GasPvtSurface surface,
        out double[] pressure)
    {
        int count = cumulative.Length;
        pressure = new double[count];

        // Rearranged material balance: z/p = (zi/pi)/(1 − Gp/G), so the solver is given a target
        // z/p. For example, pi = 5,000 psi, zi = 0.9 and Gp/G = 0.2 give 1.8e-4/0.8 = 2.25e-4.
        double safeZ = initialZ / initialPressure;
        // Each solve receives the pressure solved for the previous sample, starting from the
        // initial pressure.
        double previous = initialPressure;

        for (int i = 0; i < count; i++)
        {
            double fraction = cumulative[i] / contactedOgip;

            // The negated comparisons also catch NaN. A fraction of one would drive p/z to zero,
            // so only [0, 1) is accepted.
            if (!(fraction >= 0d) || !(fraction < 1d))
            {
                return false;
            }

            try
            {
                previous = GasPseudoTimeSolver.AveragePressure(safeZ / (1d - fraction), previous, surface);
                // An ArgumentException from the solver or the pressure-range check stops the solve
                // and returns false for this OGIP.
                PtaFluidBounds.Pressure.Validate(previous, "previous");
            }
            catch (ArgumentException)
            {
                return false;
            }

            pressure[i] = previous;
        }

        return true;
    }

    // Derivative, rate-weighted curvature and rate-normalised drawdown at the given pressures, and
    // whether each slope column varies enough to be used.
    private static bool TryDesign(
        double[] pressure,
        double[] rates,
        double[] flowingPseudopressure,
        GasPvtSurface surface,
        out double[] derivative,
        out double[] curvatureTimesRate,
        out double[] drawdown,
        out bool useDerivative,
        out bool useCurvature)
    {
        // Builds the three columns in one pass. A failed derivative, pseudopressure or drawdown at
        // any single row fails the whole design.
        int count = pressure.Length;
        derivative = new double[count];
        curvatureTimesRate = new double[count];
        drawdown = new double[count];
        useDerivative = false;
        useCurvature = false;

        bool curvatureAvailable = true;

        for (int i = 0; i < count; i++)
        {
            // A derivative failure fails the design, while a curvature failure only drops that
            // column.
            if (!TryDerivative(pressure[i], surface, out derivative[i]))
            {
                return false;
            }

            // Once curvature fails at one row, it is not attempted again and the column is
            // abandoned; earlier rows keep their values.
            if (curvatureAvailable && TryCurvature(pressure[i], surface, out double curvature))
            {
                curvatureTimesRate[i] = curvature * rates[i];
            }
            else
            {
                curvatureAvailable = false;
            }

            double drawdownPseudopressure;

            try
            {
                drawdownPseudopressure = GasPseudoPressure.At(pressure[i], surface).PsiSquaredPerCp;
            }
            catch (ArgumentException)
            {
                return false;
            }

            // The drawdown is (m(p̄) − m(pwf))/q. A zero rate gives infinity or NaN, which fails
            // the row.
            drawdown[i] = (drawdownPseudopressure - flowingPseudopressure[i]) / rates[i];

            if (!double.IsFinite(drawdown[i]))
            {
                return false;
            }
        }

        useDerivative = Varies(derivative);
        // A curvature column that failed is never marked usable, whatever values it holds.
        useCurvature = curvatureAvailable && Varies(curvatureTimesRate);

        return true;
    }

    // Whether the column's rms deviation, relative to its largest magnitude, reaches MinimumColumnVariation.
    private static bool Varies(double[] column)
    {
        // The scale is the largest of |mean| and every |value|, so an all-zero column returns
        // false. For example, [100, 100.02] has rms deviation 0.01 and scale 100.02; the ratio
        // 9.998e-5 is below 1e-4, so the column counts as constant.
        double mean = 0d;

        for (int i = 0; i < column.Length; i++)
        {
            mean += column[i];
        }

        mean /= column.Length;

        double centre = Math.Abs(mean);
        double sum = 0d;

        for (int i = 0; i < column.Length; i++)
        {
            double deviation = column[i] - mean;

            sum += deviation * deviation;
            centre = Math.Max(centre, Math.Abs(column[i]));
        }

        if (!(centre > 0d))
        {
            return false;
        }

        return Math.Sqrt(sum / column.Length) / centre >= MinimumColumnVariation;
    }

    // Condition number of the two centred, normalised columns, from their correlation.
    private static double ConditionNumber(double[] x, double[] w)
    {
        // Once centred and normalised, the columns have Gram matrix [[1, r], [r, 1]] with
        // eigenvalues 1 ± r, so the singular-value ratio is sqrt((1+r)/(1−r)). For example, r =
        // 0.98 gives sqrt(99) ≈ 9.95, just under the limit of 10.
        double sumX = 0d;
        double sumW = 0d;

        for (int i = 0; i < x.Length; i++)
        {
            sumX += x[i];
            sumW += w[i];
        }

        double meanX = sumX / x.Length;
        double meanW = sumW / w.Length;
        double normX = 0d;
        double normW = 0d;
        double cross = 0d;

        for (int i = 0; i < x.Length; i++)
        {
            double dx = x[i] - meanX;
            double dw = w[i] - meanW;

            normX += dx * dx;
            normW += dw * dw;
            cross += dx * dw;
        }

        // A constant column, or sums that are NaN, count as infinitely ill conditioned.
        if (!(normX > 0d) || !(normW > 0d))
        {
            return double.PositiveInfinity;
        }

        double correlation = Math.Abs(cross / Math.Sqrt(normX * normW));

        // Rounding can push |r| to 1; that case is treated as exact collinearity instead of
        // dividing by zero.
        if (correlation >= 1d)
        {
            return double.PositiveInfinity;
        }

        return Math.Sqrt((1d + correlation) / (1d - correlation));
    }

    /// <summary>
    /// Solves the material balance at one OGIP and reports which slope columns the regression uses
    /// there. It applies the same drop-the-curvature rule as Identified, but without the
    /// sample-count and spread checks. If the pressures cannot be solved, the outputs stay empty
    /// and both flags are false.
    /// </summary>
    private static bool TryColumns(
        double[] cumulative,
        double[] rates,
        double[] flowingPseudopressure,
        double initialPressure,
        double initialZ,
        double contactedOgip,
        GasPvtSurface surface,
        out double[] derivative,
        out double[] curvatureTimesRate,
        out double[] drawdown,
        out bool firstColumn,
        out bool secondColumn)
    {
        derivative = Array.Empty<double>();
        curvatureTimesRate = Array.Empty<double>();
        drawdown = Array.Empty<double>();
        firstColumn = false;
        secondColumn = false;

        if (!TryPressures(
                cumulative,
                initialPressure,
                initialZ,
                contactedOgip,
                surface,
                out double[] p))
        {
            return false;
        }

        if (!TryDesign(
                p,
                rates,
                flowingPseudopressure,
                surface,
                out derivative,
                out curvatureTimesRate,
                out drawdown,
                out firstColumn,
                out secondColumn))
        {
            return false;
        }

        if (firstColumn && secondColumn
            && ConditionNumber(derivative, curvatureTimesRate) > MaximumConditionNumber)
        {
            secondColumn = false;
        }

        return true;
    }

    // The regression OGIP is kept only when the straight-line OGIP's residual exceeds it by more than
    // the profile's critical ratio.
    private static bool ResolvedAgainstTheStraightLine(
        double[] cumulative,
        double[] rates,
        double[] flowingPseudopressure,
        double initialPressure,
        double initialZ,
        double straightLineOgip,
        double regressionOgip,
        GasPvtSurface surface)
    {
        // Both residuals come from the same scoring the search used, so they can be compared
        // directly.
        double regressionResidual = DrawdownResidual(
            cumulative, rates, flowingPseudopressure, initialPressure, initialZ, regressionOgip, surface);
        double straightLineResidual = DrawdownResidual(
            cumulative, rates, flowingPseudopressure, initialPressure, initialZ, straightLineOgip, surface);

        if (!double.IsFinite(regressionResidual))
        {
            return false;
        }

        // A straight-line OGIP whose pressures cannot be evaluated loses by default to a finite
        // regression residual.
        if (double.IsPositiveInfinity(straightLineResidual))
        {
            return true;
        }

        // A NaN residual, or a straight line that fits no worse, rejects the regression.
        if (!double.IsFinite(straightLineResidual) || !(straightLineResidual > regressionResidual))
        {
            return false;
        }

        if (!TryColumns(
                cumulative,
                rates,
                flowingPseudopressure,
                initialPressure,
                initialZ,
                regressionOgip,
                surface,
                out _,
                out _,
                out _,
                out bool firstColumn,
                out bool secondColumn))
        {
            return false;
        }

        // Two, plus one for each slope column used at the regression OGIP. For example, 7 samples
        // with both columns leave 7 − 4 = 3 degrees of freedom.
        int parameters = 2 + (firstColumn ? 1 : 0) + (secondColumn ? 1 : 0);
        int degreesOfFreedom = cumulative.Length - parameters;

        if (degreesOfFreedom < 1)
        {
            return false;
        }

        double critical = ProfileCriticalValue(degreesOfFreedom);

        // Equivalent to the F-test (RSSline − RSSfit)/(RSSfit/dof) > F(1, dof) at 95%. With dof =
        // 4 and F ≈ 7.71, the straight-line residual must exceed about 2.93 times the regression
        // residual.
        return straightLineResidual > regressionResidual * (1d + critical / degreesOfFreedom);
    }

    /// <summary>
    /// Computes 2p/(μz), the slope dm/dp of the real-gas pseudopressure m(p) = 2∫p/(μz)dp. Returns
    /// false for a non-positive pressure or a result that is not finite and positive.
    /// </summary>
    private static bool TryDerivative(double pressure, GasPvtSurface surface, out double derivative)
    {
        derivative = 0d;

        if (!(pressure > 0d))
        {
            return false;
        }

        double viscosity = surface.Viscosity(pressure);
        double z = surface.ZFactor(pressure);

        derivative = 2d * pressure / (viscosity * z);

        return double.IsFinite(derivative) && derivative > 0d;
    }

    private static bool TryCurvature(double pressure, GasPvtSurface surface, out double curvature)
    {
        curvature = 0d;

        // Central-difference step with a 0.01 psi floor, otherwise 1e-5 of the pressure; for
        // example, 3,000 psi gives 0.03 and 500 psi gives 0.01.
        double step = Math.Max(0.01d, 1e-5 * pressure);

        // Keeps the lower probe at a positive pressure, which TryDerivative requires.
        if (pressure - step <= 0d)
        {
            return false;
        }

        if (!TryDerivative(pressure + step, surface, out double above)
            || !TryDerivative(pressure - step, surface, out double below))
        {
            return false;
        }

        // The second derivative d²m/dp², taken as the change in slope across 2·step.
        curvature = (above - below) / (2d * step);

        return double.IsFinite(curvature);
    }

    // Residual of the rate-normalised drawdown on the derivative and curvature columns at the pressures
    // the material balance gives for the candidate OGIP; infinite when the candidate cannot be evaluated.
    private static double DrawdownResidual(
        double[] cumulative,
        double[] rates,
        double[] flowingPseudopressure,
        double initialPressure,
        double initialZ,
        double contactedOgip,
        GasPvtSurface surface)
    {
        // Repeats the work of TryPressures and TryDesign inline, but returns +∞ instead of false.
        // Failed candidates therefore can never win the grid minimum.
        int count = cumulative.Length;

        double z0Over = initialZ / initialPressure;
        double previous = initialPressure;

        var derivative = new double[count];
        var curvatureTimesRate = new double[count];
        var drawdown = new double[count];
        bool curvatureAvailable = true;

        for (int i = 0; i < count; i++)
        {
            double fraction = cumulative[i] / contactedOgip;

            if (!(fraction < 1d) || !(fraction >= 0d))
            {
                return double.PositiveInfinity;
            }

            double apparentZ = z0Over / (1d - fraction);
            double pressure;

            try
            {
                pressure = GasPseudoTimeSolver.AveragePressure(apparentZ, previous, surface);

                PtaFluidBounds.Pressure.Validate(pressure, "pressure");
            }
            catch (ArgumentException)
            {
                return double.PositiveInfinity;
            }

            if (!TryDerivative(pressure, surface, out double pseudopressureSlope))
            {
                return double.PositiveInfinity;
            }

            double drawdownPseudopressure;

            try
            {
                drawdownPseudopressure = GasPseudoPressure.At(pressure, surface).PsiSquaredPerCp;
            }
            catch (ArgumentException)
            {
                return double.PositiveInfinity;
            }

            double q = (drawdownPseudopressure - flowingPseudopressure[i]) / rates[i];

            if (!double.IsFinite(q))
            {
                return double.PositiveInfinity;
            }

            derivative[i] = pseudopressureSlope;
            drawdown[i] = q;

            // Curvature is optional: if it fails, the column is dropped for this whole candidate
            // instead of rejecting the candidate.
            if (curvatureAvailable && TryCurvature(pressure, surface, out double curvature))
            {
                curvatureTimesRate[i] = curvature * rates[i];
            }
            else
            {
                curvatureAvailable = false;
            }

            // Carries this pressure into the next sample's solve.
            previous = pressure;
        }

        // Here Varies only gates the conditioning test. A column that does not vary is still
        // passed on, and AffineResidual leaves a column out only when its centred sum of squares
        // is exactly zero.
        if (curvatureAvailable
            && Varies(derivative)
            && Varies(curvatureTimesRate)
            && ConditionNumber(derivative, curvatureTimesRate) > MaximumConditionNumber)
        {
            curvatureAvailable = false;
        }

        // Passing null fits the derivative column alone.
        return AffineResidual(derivative, curvatureAvailable ? curvatureTimesRate : null, drawdown);
    }

    // F(1, n) statistic whose cumulative probability is 0.95, found by bisection.
    internal static double ProfileCriticalValue(int degreesOfFreedom)
    {
        // The degrees of freedom must be positive. Eighty halvings of [1e-8, 1e8] narrow the
        // bracket to about 8e-17, below double resolution; for example, 4 degrees of freedom give
        // about 7.71.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(degreesOfFreedom);

        double low = 1e-8;
        double high = 100_000_000d;

        for (int i = 0; i < 80; i++)
        {
            double middle = 0.5d * (low + high);

            // FisherCdf increases with the statistic, so any point where it is below 0.95 lies
            // left of the quantile.
            if (FisherCdf(middle, degreesOfFreedom) < 0.95d)
            {
                low = middle;
            }
            else
            {
                high = middle;
            }
        }

        return 0.5d * (low + high);
    }

    /// <summary>
    /// For one numerator degree of freedom, P(F ≤ f) = I_x(1/2, d/2) with x = f/(f + d).
    /// </summary>
    private static double FisherCdf(double statistic, int degreesOfFreedom)
    {
        if (!(statistic > 0d))
        {
            return 0d;
        }

        double d = degreesOfFreedom;
        double argument = statistic / (statistic + d);

        return RegularizedIncompleteBeta(0.5, 0.5 * d, argument);
    }

    /// <summary>
    /// Computes x^a(1−x)^b/B(a,b) times a continued fraction. At or beyond x = (a+1)/(a+b+2) it
    /// uses the symmetry I_x(a,b) = 1 − I_{1−x}(b,a) instead, because the fraction converges
    /// quickly only below that point.
    /// </summary>
    private static double RegularizedIncompleteBeta(double a, double b, double x)
    {
        if (!(x > 0d))
        {
            return 0d;
        }

        if (!(x < 1d))
        {
            return 1d;
        }

        double front = Math.Exp(
            LogGamma(a + b) - LogGamma(a) - LogGamma(b) + a * Math.Log(x) + b * Math.Log(1d - x));

        if (x < (a + 1d) / (a + b + 2d))
        {
            return front * BetaContinuedFraction(a, b, x) / a;
        }

        return 1d - front * BetaContinuedFraction(b, a, 1d - x) / b;
    }

    /// <summary>
    /// Modified Lentz evaluation: c and d carry the running ratios, and each is replaced by Tiny
    /// when near zero to avoid dividing by zero. Each m adds an even and an odd term. The loop
    /// stops when the odd step's correction is within 3e-14 of 1, or after 200 rounds, and the
    /// current value is returned either way.
    /// </summary>
    private static double BetaContinuedFraction(double a, double b, double x)
    {
        const int MaximumIterations = 200;
        const double Epsilon = 3e-14;
        const double Tiny = 1e-30;

        double sum = a + b;
        double top = a + 1d;
        double bottom = a - 1d;
        double c = 1d;
        double d = 1d - sum * x / top;

        if (Math.Abs(d) < Tiny)
        {
            d = Tiny;
        }

        d = 1d / d;
        double h = d;

        for (int m = 1; m <= MaximumIterations; m++)
        {
            int m2 = 2 * m;
            double evenTerm = m * (b - m) * x / ((bottom + m2) * (a + m2));

            d = 1d + evenTerm * d;

            if (Math.Abs(d) < Tiny)
            {
                d = Tiny;
            }

            c = 1d + evenTerm / c;

            if (Math.Abs(c) < Tiny)
            {
                c = Tiny;
            }

            d = 1d / d;
            h *= d * c;

            double oddTerm = -(a + m) * (sum + m) * x / ((a + m2) * (top + m2));

            d = 1d + oddTerm * d;

            if (Math.Abs(d) < Tiny)
            {
                d = Tiny;
            }

            c = 1d + oddTerm / c;

            if (Math.Abs(c) < Tiny)
            {
                c = Tiny;
            }

            d = 1d / d;

            double correction = d * c;

            h *= correction;

            if (Math.Abs(correction - 1d) < Epsilon)
            {
                break;
            }
        }

        return h;
    }

    // Lanczos approximation, with reflection below one half.
    private static double LogGamma(double z)
    {
        // Uses the reflection Γ(z)Γ(1−z) = π/sin(πz) for arguments below one half.
        if (z < 0.5d)
        {
            return Math.Log(Math.PI / Math.Sin(Math.PI * z)) - LogGamma(1d - z);
        }

        // Shifted so the series below is evaluated for Γ(z+1).
        z -= 1d;

        ReadOnlySpan<double> g =
        [
            0.99999999999980993d, 676.5203681218851d, -1259.1392167224028d, 771.32342877765313d,
            -176.61502916214059d, 12.507343278686905d, -0.13857109526572012d, 9.9843695780195716e-6,
            1.5056327351493116e-7
        ];

        double sum = g[0];

        for (int i = 1; i < g.Length; i++)
        {
            sum += g[i] / (z + i);
        }

        double t = z + 7.5d;

        return 0.5d * Math.Log(2d * Math.PI) + (z + 0.5d) * Math.Log(t) - t + Math.Log(sum);
    }

    // Minimum over c, a and b of sum_i (y_i - c - a x_i - b w_i)^2; the w column is omitted when null.
    private static double AffineResidual(double[] x, double[]? w, double[] y)
    {
        // Centring every column removes the intercept c. The slopes then come from 2×2 normal
        // equations in standardised form, with x and w scaled to unit sum of squares and r as
        // their correlation.
        int n = y.Length;
        double meanX = 0d, meanW = 0d, meanY = 0d;

        for (int i = 0; i < n; i++)
        {
            meanX += x[i];
            meanY += y[i];

            if (w != null)
            {
                meanW += w[i];
            }
        }

        meanX /= n;
        meanY /= n;

        if (w != null)
        {
            meanW /= n;
        }

        double sxx = 0d, sww = 0d, sxw = 0d, sxy = 0d, sty = 0d;

        for (int i = 0; i < n; i++)
        {
            double dx = x[i] - meanX;
            double dy = y[i] - meanY;

            sxx += dx * dx;
            sxy += dx * dy;

            if (w != null)
            {
                double dw = w[i] - meanW;

                sww += dw * dw;
                sxw += dx * dw;
                sty += dw * dy;
            }
        }

        bool xVaries = sxx > 0d;
        bool dVaries = w != null && sww > 0d;

        double a = 0d;
        double b = 0d;

        if (xVaries && dVaries)
        {
            double sxwMax = Math.Sqrt(sxx);
            double sywMax = Math.Sqrt(sww);
            double correlation = sxw / (sxwMax * sywMax);
            double denominator = 1d - correlation * correlation;

            // Below this tolerance the columns are collinear and only the first is fitted.
            if (Math.Abs(denominator) > Collinear)
            {
                // Solves α + rβ = sxy/√sxx and rα + β = sty/√sww for the standardised slopes, then
                // divides each by its column's scale to get a and b.
                a = (sxy / sxwMax - correlation * sty / sywMax) / denominator / sxwMax;
                b = (sty / sywMax - correlation * sxy / sxwMax) / denominator / sywMax;
            }
            else
            {
                // When 1 − r² is within 1e-12 of zero the system is singular, so only x is fitted.
                a = sxy / sxx;
            }
        }
        else if (xVaries)
        {
            a = sxy / sxx;
        }
        else if (dVaries)
        {
            b = sty / sww;
        }

        // Residual sum of squares about the fitted centred plane; with no varying column it equals
        // y's total sum of squares about its mean.
        double residual = 0d;

        for (int i = 0; i < n; i++)
        {
            double fitted = a * (x[i] - meanX);

            if (w != null)
            {
                fitted += b * (w[i] - meanW);
            }

            double deviation = y[i] - meanY - fitted;

            residual += deviation * deviation;
        }

        return double.IsFinite(residual) ? residual : double.PositiveInfinity;
    }
}
