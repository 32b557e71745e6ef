using Mimebex.Numerics.RootFinding;
using Mimebex.XllExpress.Aspects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.PO.Module.Udf.Category.Utilities;

/// <summary>
/// Finds where two curves cross: the gap between them changes sign there.
/// The gap is read at the sample x values of both sets within their shared range, in order,
/// and each change of sign between consecutive readings is pinned down by a root finder
/// (or by straight-line interpolation for linear curves).
/// </summary>
/// <remarks>
/// For cubic curves the gap's turning points inside each piece are added to the readings
/// (<see cref="TurningPoints"/>), so that a crossing pair hidden between two sample points is not missed.
/// </remarks>
internal static class CurveCrossing {
    /// <summary>
    /// The x of the one crossing picked by its occurrence number ("1" or omitted: the first in
    /// x order, "2": the second, "-1": the last, "-2": the second to last, ...), within the
    /// two curves' shared x range.
    /// </summary>
    public static double Find(Func<double, double> curve1, Func<double, double> curve2, double[] xValues1, double[] xValues2, bool linear, double occurrence) {
        // NaN fails every comparison, so it needs its own test. Without this check, 2.5 would be
        // cast to 2 below.
        if (double.IsNaN(occurrence) || occurrence != Math.Round(occurrence)) {
            throw new ArgumentException($"occurrence must be a whole number (1 for the first crossing, -1 for the last); got {ValidationHelper.Format(occurrence)}.");
        }

        // Throws when the x ranges don't overlap, before any curve is evaluated.
        var (from, to) = SharedRange(xValues1, xValues2);
        var crossings = Crossings(curve1, curve2, xValues1, xValues2, from, to, linear);
        // Only as much of the crossing sequence as occurrence needs: the first one, the first
        // 'occurrence' ones, or, for a negative occurrence, all of them.
        List<double> found = occurrence == 0 || occurrence == 1
            ? crossings.Take(1).ToList()
            : occurrence > 1
                ? crossings.Take(occurrence > int.MaxValue ? int.MaxValue : (int)occurrence).ToList()
                : crossings.ToList();
        if (found.Count == 0) {
            throw NoCrossing(curve1, curve2, from, to);
        }

        // "-1" is the last crossing, "-k" the k-th from the end.
        int index = occurrence == 0 || occurrence == 1 ? 0 : occurrence > 0 && occurrence <= found.Count ? (int)occurrence - 1 : occurrence < 0 && -occurrence <= found.Count ? found.Count + (int)occurrence : -1;
        if (index < 0) {
            // For a positive occurrence, found was cut short, so the true count needs a second
            // pass over the lazy sequence, which reads the curves again.
            int count = occurrence > 0 ? crossings.Count() : found.Count;
            throw new ArgumentException($"occurrence {ValidationHelper.Format(occurrence)} asks for a crossing the curves don't have: they cross {count} time{(count == 1 ? "" : "s")} between x = {ValidationHelper.Format(from)} and " +
                $"x = {ValidationHelper.Format(to)}.");
        }
        return found[index];
    }

    /// <summary>
    /// Every crossing within the curves' shared x range, in x order.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// The curves share no x range, or don't cross there: one lies above the other throughout.
    /// </exception>
    public static double[] All(Func<double, double> curve1, Func<double, double> curve2, double[] xValues1, double[] xValues2, bool linear) {
        var (from, to) = SharedRange(xValues1, xValues2);
        double[] crossings = Crossings(curve1, curve2, xValues1, xValues2, from, to, linear).ToArray();
        if (crossings.Length == 0) {
            throw NoCrossing(curve1, curve2, from, to);
        }
        return crossings;
    }

    /// <summary>
    /// The crossings, in x order. A change of sign between readings is a crossing found by the
    /// root finder; a run of readings where the curves meet exactly is reported once, at its
    /// first x, when the gap leaves it with a different sign than it had before it.
    /// </summary>
    private static IEnumerable<double> Crossings(Func<double, double> curve1, Func<double, double> curve2, double[] xValues1, double[] xValues2, double from, double to, bool linear) {
        // Gaps smaller than this are taken as zero: rounding in the interpolations scales with
        // the curves' magnitudes.
        double tolerance = 1e-12 * Math.Max(xValues1.Concat(xValues2).Where(x => x >= from && x <= to).Append(from).Append(to)
            .Select(x => Math.Max(Math.Abs(curve1(x)), Math.Abs(curve2(x)))).Max(), 1e-300);

        // The gap curve1 - curve2, snapped to exactly 0 within tolerance so that near-touching
        // points count as meetings, not sign changes. A NaN gap would compare unequal to
        // everything and hide a crossing, so it is an error.
        double NeutralGap(double x) {
            double d = curve1(x) - curve2(x);
            if (double.IsNaN(d)) {
                throw new ArgumentException($"The curves have no value at x = {ValidationHelper.Format(x)}: a y value is not a number.");
            }
            return Math.Abs(d) <= tolerance ? 0d : d;
        }

        // grid always holds from and to, so grid[0] exists even when from == to.
        var grid = Breakpoints(NeutralGap, xValues1, xValues2, from, to, linear);
        // sign stays 0 only while every reading so far has been a meeting.
        int sign = 0;
        double? join = null;
        double previousX = grid[0], previous = NeutralGap(grid[0]);
        if (previous == 0d)
            join = previousX;
        else
            sign = Math.Sign(previous);
        for (int i = 1; i < grid.Count; i++) {
            var x = grid[i];
            var value = NeutralGap(x);
            if (value == 0d) {
                // The curves meet here; a run of meetings is kept as its first x.
                double meeting = join ?? x;
                join = meeting;
            } else {
                int valueSign = Math.Sign(value);
                // Gaps -1, 0, 0, +2 yield the x of the first 0. Gaps -1, 0, -3 yield nothing,
                // because the curves only touch. A run at the very start (sign 0) counts once the
                // gap leaves it.
                if (join is double j2) {
                    // The meeting is a crossing unless the gap returns to the sign it had before it.
                    if (sign == 0 || sign != valueSign) {
                        yield return j2;
                    }
                    join = null;
                } else if (previous != 0d && valueSign != sign) {
                    // Reached only when both readings are nonzero with opposite signs. For linear
                    // curves, gaps -1 at x=0 and +3 at x=4 give 0 - (-1)(4 - 0)/(3 + 1) = 1.
                    yield return linear
                        ? previousX - previous * (x - previousX) / (value - previous)
                        : Solver.FindRoot(NeutralGap, previousX, x);
                }
                // sign keeps the last nonzero gap, which a later meeting run is compared against.
                sign = valueSign;
            }
            (previousX, previous) = (x, value);
        }

        // The curves still meet at the end of the range.
        if (join is double last) {
            // A run reaching the end of the range is reported whatever sign came before it.
            yield return last;
        }
    }

    /// <summary>
    /// The x values at which the gap is read: the sample x values of both sets inside the
    /// shared range and its two ends, sorted and without duplicates. For cubic curves the gap's
    /// turning points inside each piece are added as well.
    /// </summary>
    private static List<double> Breakpoints(Func<double, double> gap, double[] xValues1, double[] xValues2, double from, double to, bool linear) {
        // Inner values are filtered strictly and the ends appended, so each end appears once after
        // Distinct. The sort is needed because neither x set has to be sorted.
        var grid = xValues1.Concat(xValues2).Where(x => x > from && x < to).Append(from).Append(to).Distinct().Order().ToList();
        if (linear) return grid;

        // Turning points go between each pair of neighbours, so r stays sorted. A dip of the gap
        // across zero and back between two samples then shows as two sign changes.
        var r = new List<double> { grid[0] };
        for (int i = 1; i < grid.Count; i++) {
            double a = grid[i - 1], b = grid[i];
            r.AddRange(TurningPoints(gap, a, b));
            r.Add(b);
        }

        return r;
    }

    /// <summary>
    /// The x values strictly between a and b where the gap, fitted as a cubic in t over [a, b]
    /// through four equally spaced samples, has a turning point, in order.
    /// </summary>
    private static IEnumerable<double> TurningPoints(Func<double, double> gap, double a, double b) {
        const double step = 1.0 / 3.0;
        double h = b - a;
        double G(double t) => gap(a + t * h);
        // Between consecutive grid points both splines are single cubics, so four samples at t =
        // 0, 1/3, 2/3, 1 fit the gap exactly, up to rounding.
        double n = G(0), u = G(step), z = G(2 * step), c = G(1);
        // G(t) = n + y * t + b2 * t^2 + a2 * t^3 through the four samples.
        double a2 = 4.5 * (c - 3.0 * z + 3.0 * u - n), b2 = 4.5 * (z - 2.0 * u + n) - a2, y = 3.0 * (u - n) - b2 / 3.0 - a2 / 9.0;
        double[] roots;
        // With a negligible cubic term, the gap is a quadratic with one turning point at t = -y /
        // (2 b2). If the quadratic term is also zero, the gap is straight and has none.
        if (Math.Abs(a2) < 1e-14 * (Math.Abs(y) + Math.Abs(b2) + 1.0e-300)) {
            roots = Math.Abs(b2) < 1.0e-300 ? [] : [-y / (2.0 * b2)];
        } else {
            // Turning points solve G'(t) = y + 2 b2 t + 3 a2 t^2 = 0, and this is that quadratic's
            // discriminant.
            double discriminant = 4.0 * b2 * b2 - 12.0 * a2 * y;
            if (discriminant < 0.0) return [];
            double root = Math.Sqrt(discriminant);
            roots = [(-2.0 * b2 - root) / (6.0 * a2), (-2.0 * b2 + root) / (6.0 * a2)];
        }
        // Only t strictly inside (0, 1) is kept, so no turning point duplicates a or b. Order is
        // needed because a negative a2 reverses the two roots.
        return roots.Where(t => t > 1e-12 && t < 0.999999999999).Order().Select(t => a + t * h);
    }

    private static ArgumentException NoCrossing(Func<double, double> curve1, Func<double, double> curve2, double from, double to) {
        // The side is read at from only; a gap of 0 or less there is worded as below.
        string side = curve1(from) - curve2(from) > 0 ? "above" : "below";
        return new ArgumentException($"The curves don't cross between x = {ValidationHelper.Format(from)} and x = {ValidationHelper.Format(to)}, " +
            $"the range both cover: curve 1 stays {side} curve 2.");
    }

    /// <summary>
    /// The x range both sets of points cover: from the later of their first x values to the
    /// earlier of their last.
    /// </summary>
    private static (double From, double To) SharedRange(double[] xValues1, double[] xValues2) {
        // Min and Max are used because the x values need not be sorted. from == to is allowed and
        // leaves a single reading.
        double from = Math.Max(xValues1.Min(), xValues2.Min());
        double to = Math.Min(xValues1.Max(), xValues2.Max());
        if (from > to) {
            throw new ArgumentException($"The curves share no x range: x_values_1 runs from {ValidationHelper.Format(xValues1.Min())} to {ValidationHelper.Format(xValues1.Max())}, " +
                $"and x_values_2 from {ValidationHelper.Format(xValues2.Min())} " +
                $"to {ValidationHelper.Format(xValues2.Max())}.");
        }
        return (from, to);
    }
}
