using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting;
using Mimebex.Engineering.DCA.Fitting.Utils;
using Mimebex.Engineering.Core.Validation;
using MathNet.Numerics.LinearAlgebra;
using System.Linq;

namespace Mimebex.Engineering.DCA.SecondaryPhase;

/// <summary>
/// A power-law ratio of a secondary phase to its primary:
/// R(t) = C * (t / T0)^M, with the exponent switching to M0 before T0.
/// </summary>
/// <remarks>
/// <para>
/// <b>The ratio is not a decline.</b> This class does not derive from
/// <see cref="DeclineModelBase"/> and has no cumulative or time-to-rate computations:
/// those integrate a rate against time, and integrating R against t gives a ratio times a
/// time, which is not a volume.
/// </para>
/// <para>
/// To forecast a secondary stream, evaluate <see cref="Ratio"/> against the primary's
/// rate, or use <see cref="SecondaryPhaseForecast"/>.
/// </para>
/// <para>
/// <b>Sign conventions.</b> <c>M</c> is the log-log slope within a segment and can take
/// either sign. <c>MinRatio</c> and <c>MaxRatio</c> are <i>always non-negative</i>: the
/// values clipped are produced ratios (bbl/MMscf and the like), which are non-negative by
/// definition.
/// </para>
/// <para>
/// <b>Clipping sets breakpoints.</b> The floor and ceiling clip the value
/// <see cref="Ratio"/> returns; the times at which the power law meets a bound are
/// breakpoints for <see cref="SecondaryPhaseForecast.Cumulative"/>.
/// </para>
/// </remarks>
public sealed class PowerLawRatio
{
    /// <summary>
    /// Scale of the ratio at T0. Positive.
    /// </summary>
    public double C { get; }

    /// <summary>
    /// Log-log slope at and after T0. Can take either sign.
    /// </summary>
    public double M { get; }

    /// <summary>
    /// Log-log slope before T0. Equal to <see cref="M"/> when there is no break.
    /// </summary>
    public double M0 { get; }

    /// <summary>
    /// Lower bound on the ratio, if any. Always non-negative.
    /// </summary>
    public double? MinRatio { get; }

    /// <summary>
    /// Upper bound on the ratio, if any. Always non-negative.
    /// </summary>
    public double? MaxRatio { get; }

    /// <summary>
    /// Time at which the slope changes, and the origin of the power law. Positive.
    /// </summary>
    public double T0 { get; }

    /// <summary>
    /// Creates a power-law ratio.
    /// </summary>
    /// <param name="c">Scale at <paramref name="t0"/>. Must be positive.</param>
    /// <param name="m">Slope at and after <paramref name="t0"/>. Either sign.</param>
    /// <param name="t0">Switch time and origin. Must be positive.</param>
    /// <param name="m0">Slope before <paramref name="t0"/>. Defaults to <paramref name="m"/>.</param>
    /// <param name="minRatio">Lower bound on the ratio. Must be non-negative.</param>
    /// <param name="maxRatio">Upper bound on the ratio. Must be non-negative and not below <paramref name="minRatio"/>.</param>
    public PowerLawRatio(
        double c,
        double m,
        double t0 = 1.0,
        double? m0 = null,
        double? minRatio = null,
        double? maxRatio = null)
    {
        DeclineBounds.ProducedRatio.Validate(c, nameof(c));
        DeclineBounds.RatioExponent.Validate(m, nameof(m));
        DeclineBounds.TimePositive.Validate(t0, nameof(t0));

        // The rest of the class reads M0 == M as "no break": Breakpoints skips the pivot,
        // GetParameters omits M0, and error messages name m.
        double m0Value = m0 ?? m;

        DeclineBounds.RatioExponent.Validate(m0Value, nameof(m0));

        if (minRatio.HasValue)
            DeclineBounds.ProducedRatio.Validate(minRatio.Value, nameof(minRatio));

        if (maxRatio.HasValue)
            DeclineBounds.ProducedRatio.Validate(maxRatio.Value, nameof(maxRatio));

        // Equal bounds are allowed and give a constant ratio.
        if (minRatio.HasValue && maxRatio.HasValue && maxRatio.Value < minRatio.Value)
            throw new ArgumentException(
                $"The upper bound on the ratio ({maxRatio.Value}) may not be below the lower bound ({minRatio.Value}).",
                nameof(maxRatio));

        C = c;
        M = m;
        M0 = m0Value;
        MinRatio = minRatio;
        MaxRatio = maxRatio;
        T0 = t0;
    }

    /// <summary>
    /// The ratio at a given time, C * (t / T0)^M with the exponent switching to <see cref="M0"/>
    /// before T0, clipped to the configured bounds if any.
    /// </summary>
    /// <param name="time">Time. Must be non-negative.</param>
    /// <returns>The secondary-to-primary ratio, in the units of the produced ratio: C is given
    /// in units of the secondary rate over the primary rate.</returns>
    public double Ratio(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));

        // Because T0 is positive, t = 0 always falls in the pre-pivot segment, so only M0's sign
        // decides the result here. Math.Pow(0, negative) would give +infinity.
        if (time == 0.0)
        {
            // A negative exponent diverges at t = 0. Without an upper bound there is no
            // value to return; with one, the ratio is clipped to it.
            if (M0 < 0.0)
            {
                if (!MaxRatio.HasValue)
                {
                    string which = M0 == M ? $"m = {M}" : $"m0 = {M0}";
                    throw new ArgumentOutOfRangeException(
                        nameof(time),
                        time,
                        $"A power-law ratio with a negative exponent diverges at t = 0. Got {which}.");
                }

                // The constructor keeps MaxRatio >= MinRatio, so this clip returns MaxRatio
                // unchanged.
                return Clip(MaxRatio.Value);
            }

            // Exponent 0 is constant: R(0) = C, not 0 * 0^0.
            return Clip(M0 == 0.0 ? C : 0.0);
        }

        // At t = T0 the base is 1, so both slopes give C: the curve is continuous at the pivot and
        // only its slope changes. Example: C = 100, M = -0.5, T0 = 1, t = 4 gives 100 * 4^-0.5 =
        // 50.
        double exponent = time < T0 ? M0 : M;
        double value = Clip(C * Math.Pow(time / T0, exponent));

        // C * t^M is positive by construction, so the clipped value can only be checked
        // here that it is still a produced ratio: t^M can push it to an infinity at very
        // large or very small t.
        DeclineBounds.ProducedRatio.Validate(value, "ratio");

        return value;
    }

    /// <summary>
    /// The secondary rate at a given time: the primary rate times the ratio, q_secondary =
    /// q_primary * R(t).
    /// </summary>
    /// <param name="primaryRate">Primary rate. Must be non-negative and finite.</param>
    /// <param name="time">Time. Must be non-negative.</param>
    public double SecondaryRate(double primaryRate, double time)
    {
        DeclineBounds.Rate.Validate(primaryRate, nameof(primaryRate));

        // Both factors can be finite while their product overflows to infinity, which is why the
        // result is checked again.
        double rate = primaryRate * Ratio(time);

        DeclineBounds.Rate.Validate(rate, "rate");

        return rate;
    }

    /// <summary>
    /// Gets the parameters of the ratio as a string.
    /// </summary>
    public string GetParameters()
    {
        string result = $"C = {C}, M = {M}, T0 = {T0}";

        if (M0 != M)
            result += $", M0 = {M0}";

        if (MinRatio.HasValue)
            result += $", Min = {MinRatio.Value}";

        if (MaxRatio.HasValue)
            result += $", Max = {MaxRatio.Value}";

        return result;
    }

    /// <summary>
    /// Times at which a power-law segment meets a clipping bound, inside the segment's
    /// range, in ascending order.
    /// </summary>
    /// <remarks>
    /// <c>C * (t / T0)^M = bound</c> solves to <c>t = T0 * (bound / C)^(1 / M)</c>: inside a
    /// single segment the log-log line crosses either bound at most once. A break at
    /// <see cref="T0"/> is not a clip and is omitted; it is handled by
    /// <see cref="SecondaryPhaseForecast.Cumulative"/> directly.
    /// </remarks>
    internal IReadOnlyList<double> ClampSwitchTimes()
    {
        if (MinRatio == null && MaxRatio == null)
            return Array.Empty<double>();

        // A zero scale is constant zero and never crosses a bound.
        if (C == 0.0)
            return Array.Empty<double>();

        var times = new List<double>();

        // The pre-pivot slope is searched only on (0, T0) and the post-pivot slope only on (T0,
        // infinity). A crossing that one slope's line makes outside its own segment is not on the
        // curve.
        AddSwitchTimes(times, M0, 0.0, T0);
        AddSwitchTimes(times, M, T0, double.PositiveInfinity);

        // Up to four crossings arrive grouped by segment. Within a segment the floor and ceiling
        // crossings come in either order, depending on the sign of the slope.
        times.Sort();

        return times;
    }

    private void AddSwitchTimes(List<double> times, double exponent, double from, double to)
    {
        // A zero slope keeps the segment at C, so it never crosses a bound, and 1 / exponent would
        // be infinite.
        if (exponent == 0.0)
            return;

        foreach (double? bound in new[] { MinRatio, MaxRatio })
        {
            // A bound equal to C is met only at T0 itself, which is the pivot and lies inside
            // neither open interval.
            if (bound == null || bound.Value == C)
                continue;

            // Example: C = 100, exponent -0.5, T0 = 1, bound 25 gives 0.25^-2 = 16, and 100 *
            // 16^-0.5 = 25.
            double crossing = T0 * Math.Pow(bound.Value / C, 1.0 / exponent);

            if (crossing > from && crossing < to)
                times.Add(crossing);
        }
    }

    private double Clip(double value)
    {
        // The floor is applied before the ceiling. Because MaxRatio >= MinRatio, the order does
        // not change the result.
        if (MinRatio != null && value < MinRatio.Value)
            value = MinRatio.Value;

        if (MaxRatio != null && value > MaxRatio.Value)
            value = MaxRatio.Value;

        return value;
    }
}

/// <summary>
/// A single log-log segment of a power-law ratio, x(t) = exp(lnC + m * ln(t / t0)), as a
/// fittable curve. The slope is carried over unclipped, so the fit sees the segment its own
/// regression describes rather than one the wrapper has already rectified.
/// </summary>
internal sealed class PowerLawRatioCurve : DeclineModelBase
{
    private readonly double _t0;

    public PowerLawRatioCurve(double lnC, double m, double t0)
        : base([lnC, m])
    {
        _t0 = t0;
    }

    /// <summary>
    /// This value is a ratio, not a volume rate. Parameter 0 is ln C, so every trial scale the
    /// search proposes maps to a positive ratio. At time 0 the logarithm is -infinity.
    /// </summary>
    public override double Rate(double time) =>
        Math.Exp(Parameters[0] + Parameters[1] * Math.Log(time / _t0));

    public override string GetParameters() =>
        $"lnC = {Parameters[0]}, M = {Parameters[1]}, T0 = {_t0}";
}

/// <summary>
/// Fitting of a power-law ratio.
/// </summary>
/// <remarks>
/// <para>
/// The fit works on the logarithm of the ratio: the scale is searched as <c>ln C</c>, the
/// objective is a log-space sum of squared errors, and the search is Nelder-Mead, started
/// from a closed-form weighted least-squares line of <c>ln(ratio)</c> against
/// <c>ln(t / t0)</c>.
/// </para>
/// <para>
/// Because the fit is in log space, every time and every observed ratio must be strictly
/// positive; zero-ratio points have to be removed before fitting.
/// </para>
/// </remarks>
public static class PowerLawRatioFitter
{
    /// <summary>
    /// Factor by which the fitted scale may move either way from its closed-form starting
    /// value. It exists because <see cref="PowerLawRatio"/>'s constructor refuses an
    /// infinite scale, so the search cannot be given an infinite interval.
    /// </summary>
    private const double CSpan = 1000.0;

    /// <summary>
    /// Fits a power-law ratio to a weighted ratio-vs-time history.
    /// </summary>
    /// <param name="time">Times. Must be positive.</param>
    /// <param name="ratio">Observed secondary-to-primary ratios. Must be strictly positive.</param>
    /// <param name="weights">Optional per-point weights, in ratio space, which are plain doubles.</param>
    /// <param name="t0">Switch time. Fixed rather than fit: it is a choice of origin.</param>
    public static PowerLawRatio Fit(
        IReadOnlyList<double> time,
        IReadOnlyList<double> ratio,
        IReadOnlyList<double>? weights = null,
        double t0 = 1.0)
    {
        FitResult result = FitCore(time, ratio, weights, t0);

        return ToModel(result, t0);
    }

    /// <summary>
    /// Like <see cref="Fit"/>, but also returns the <see cref="FitResult"/> with its
    /// fit statistics.
    /// </summary>
    public static (PowerLawRatio Model, FitResult Result) FitWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> ratio,
        IReadOnlyList<double>? weights = null,
        double t0 = 1.0)
    {
        FitResult result = FitCore(time, ratio, weights, t0, withStatistics: true);

        return (ToModel(result, t0), result);
    }

    private static FitResult FitCore(
        IReadOnlyList<double> time,
        IReadOnlyList<double> ratio,
        IReadOnlyList<double>? weights,
        double t0,
        bool withStatistics = false)
    {
        ValidateHistory(time, ratio, weights, t0);

        (double lnC0, double m0) = LogLogLine(time, ratio, weights, t0);

        // Start the search with the slope inside its bounds.
        m0 = Math.Clamp(m0, DeclineBounds.RatioExponent.Min, DeclineBounds.RatioExponent.Max);

        // The search runs on ln C, so the factor becomes an additive span: the scale can range
        // from C0 / 1000 to C0 * 1000, about 6.91 either way in log space.
        double spanLn = Math.Log(CSpan);

        double[] lowerBounds =
        [
            lnC0 - spanLn,
            DeclineBounds.RatioExponent.Min,
        ];

        double[] upperBounds =
        [
            lnC0 + spanLn,
            DeclineBounds.RatioExponent.Max,
        ];

        var curve = new PowerLawRatioCurve(lnC0, m0, t0);

        FitterBuilder builder = new FitterBuilder()
            .WithNelderMead(1000, 1e-8)
            .WithLogSse(0.0)
            .WithBounds(lowerBounds, upperBounds);

        // The curve parameters, start vector and bounds all use the order [lnC, m]. Changing one
        // of them without the others makes the search inconsistent.
        return withStatistics
            ? builder.FitWithResult(curve, time, ratio, [lnC0, m0], weights)
            : builder.FitCore(curve, time, ratio, [lnC0, m0], weights);
    }

    private static PowerLawRatio ToModel(FitResult result, double t0)
    {
        // The constructor validates the slope against RatioExponent. Clamping here keeps a fitted
        // value at the edge of the box from being rejected there.
        double m = Math.Clamp(result.Parameters[1], DeclineBounds.RatioExponent.Min, DeclineBounds.RatioExponent.Max);
        double c = Math.Exp(result.Parameters[0]);

        // A fitted model has no floor or ceiling, and its M0 defaults to M.
        return new PowerLawRatio(c: c, m: m, t0: t0);
    }

    /// <summary>
    /// Fits a power-law ratio with separate pre- and post-pivot slopes, continuous at
    /// <paramref name="t0"/>.
    /// </summary>
    /// <param name="time">Times. Must be positive and span both sides of
    /// <paramref name="t0"/>: a history entirely on one side carries no evidence about the
    /// other slope.
    /// </param>
    /// <param name="ratio">Observed secondary-to-primary ratios. Must be strictly positive.</param>
    /// <param name="weights">Optional per-point weights, in ratio space, which are plain doubles.</param>
    /// <param name="t0">Pivot time at which the slope changes and the curve is continuous.
    /// Fixed rather than fit: it is a choice of origin.
    /// </param>
    public static PowerLawRatio FitTwoSlope(
        IReadOnlyList<double> time,
        IReadOnlyList<double> ratio,
        IReadOnlyList<double>? weights = null,
        double t0 = 1.0)
    {
        FitResult result = FitTwoSlopeCore(time, ratio, weights, t0);

        return ToTwoSlopeModel(result, t0);
    }

    /// <summary>
    /// Like <see cref="FitTwoSlope"/>, but also returns the <see cref="FitResult"/> with its
    /// fit statistics.
    /// </summary>
    public static (PowerLawRatio Model, FitResult Result) FitTwoSlopeWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> ratio,
        IReadOnlyList<double>? weights = null,
        double t0 = 1.0)
    {
        FitResult result = FitTwoSlopeCore(time, ratio, weights, t0, withStatistics: true);

        return (ToTwoSlopeModel(result, t0), result);
    }

    private static FitResult FitTwoSlopeCore(
        IReadOnlyList<double> time,
        IReadOnlyList<double> ratio,
        IReadOnlyList<double>? weights,
        double t0,
        bool withStatistics = false)
    {
        ValidateHistory(time, ratio, weights, t0);
        // This runs before the hinge solve, so a one-sided history is reported with a message that
        // says which side is short.
        RequireBothSidesOfThePivot(time, weights, t0);

        (double lnC0, double m00, double m0) = HingeLeastSquares(time, ratio, weights, t0);

        // Start the search with both slopes inside their bounds.
        m00 = Math.Clamp(m00, DeclineBounds.RatioExponent.Min, DeclineBounds.RatioExponent.Max);
        m0 = Math.Clamp(m0, DeclineBounds.RatioExponent.Min, DeclineBounds.RatioExponent.Max);

        double spanLn = Math.Log(CSpan);

        double[] lowerBounds =
        [
            lnC0 - spanLn,
            DeclineBounds.RatioExponent.Min,
            DeclineBounds.RatioExponent.Min,
        ];

        double[] upperBounds =
        [
            lnC0 + spanLn,
            DeclineBounds.RatioExponent.Max,
            DeclineBounds.RatioExponent.Max,
        ];

        var curve = new TwoSlopePowerLawRatioCurve(lnC0, m00, m0, t0);

        FitterBuilder builder = new FitterBuilder()
            .WithNelderMead(1000, 1e-8)
            .WithLogSse(0.0)
            .WithBounds(lowerBounds, upperBounds);

        return withStatistics
            ? builder.FitWithResult(curve, time, ratio, [lnC0, m00, m0], weights)
            : builder.FitCore(curve, time, ratio, [lnC0, m00, m0], weights);
    }

    private static PowerLawRatio ToTwoSlopeModel(FitResult result, double t0)
    {
        // Parameter 1 is the pre-pivot slope and goes to m0. Parameter 2 is the post-pivot slope
        // and goes to m.
        double m0 = Math.Clamp(result.Parameters[1], DeclineBounds.RatioExponent.Min, DeclineBounds.RatioExponent.Max);
        double m = Math.Clamp(result.Parameters[2], DeclineBounds.RatioExponent.Min, DeclineBounds.RatioExponent.Max);
        double c = Math.Exp(result.Parameters[0]);

        return new PowerLawRatio(c: c, m: m, t0: t0, m0: m0);
    }

    /// <summary>
    /// Weighted least-squares fit of ln(ratio) against ln(t / <paramref name="t0"/>) with a
    /// shared intercept and separate slopes before and after <paramref name="t0"/>.
    /// </summary>
    /// <remarks>
    /// Points on <c>t &lt; t0</c> constrain only m0; points on <c>t &gt;= t0</c>
    /// constrain only m. At <c>t = t0</c> exactly, ln(t / t0) is zero, so the point
    /// constrains only the intercept.
    /// </remarks>
    private static (double lnC, double m0, double m1) HingeLeastSquares(
        IReadOnlyList<double> time,
        IReadOnlyList<double> ratio,
        IReadOnlyList<double>? weights,
        double t0)
    {
        // Each point contributes the basis row [1, u, 0] before t0 or [1, 0, u] at or
        // after it, where u = ln(t/t0).
        var a = Matrix<double>.Build.Dense(3, 3);
        var b = Vector<double>.Build.Dense(3);

        // This builds the normal equations A x = b, with A = sum of w * basis * basis^T and b =
        // sum of w * basis * y. If the history lies all on one side of t0, one slope's row and
        // column stay zero and A is singular.
        for (int i = 0; i < time.Count; i++)
        {
            double w = weights == null ? 1.0 : weights[i];

            double u = Math.Log(time[i] / t0);
            double y = Math.Log(ratio[i]);

            // The strict < matches PowerLawRatio.Ratio: a point exactly at t0 goes on the
            // post-pivot side, where u = 0 anyway.
            var basis = time[i] < t0
                ? new[] { 1.0, u, 0.0 }
                : new[] { 1.0, 0.0, u };

            for (int k = 0; k < 3; k++)
            {
                b[k] += w * basis[k] * y;

                for (int r = 0; r < 3; r++)
                    a[k, r] += w * basis[k] * basis[r];
            }
        }

        double[] solution;

        try
        {
            // A singular or near-singular system may surface either as an exception or as
            // non-finite entries. Both paths below report the same message.
            solution = a.Solve(b).ToArray();
        }
        catch (ArgumentException)
        {
            // Reported in the library's own terms rather than as a MathNet error.
            throw new ArgumentException(
                "The ratio history does not identify both slopes; it needs data on both sides of the pivot.",
                nameof(time));
        }

        if (solution.Any(double.IsNaN) || solution.Any(double.IsInfinity))
            throw new ArgumentException(
                "The ratio history does not identify both slopes; it needs data on both sides of the pivot.",
                nameof(time));

        return (solution[0], solution[1], solution[2]);
    }

    /// <summary>
    /// Weighted least-squares slope and intercept of <c>ln(ratio)</c> against
    /// <c>ln(t / t0)</c>, used as the starting point for the fitted log-line
    /// <c>x(t) = exp(lnC + m ln(t / t0))</c>.
    /// </summary>
    private static (double lnC, double m) LogLogLine(
        IReadOnlyList<double> time,
        IReadOnlyList<double> ratio,
        IReadOnlyList<double>? weights,
        double t0)
    {
        double sumW = 0.0, sumWU = 0.0, sumWY = 0.0;

        for (int i = 0; i < time.Count; i++)
        {
            double w = weights == null ? 1.0 : weights[i];

            double u = Math.Log(time[i] / t0);
            double y = Math.Log(ratio[i]);

            sumW += w;
            sumWU += w * u;
            sumWY += w * y;
        }

        // The negated comparison makes a NaN total throw as well as a zero or negative one.
        if (!(sumW > 0.0))
            throw new ArgumentException(
                "At least two points must carry a weight greater than zero.",
                nameof(weights));

        double meanU = sumWU / sumW;
        double meanY = sumWY / sumW;

        double sumWDu2 = 0.0, sumWDuDy = 0.0;

        for (int i = 0; i < time.Count; i++)
        {
            double w = weights == null ? 1.0 : weights[i];

            double du = Math.Log(time[i] / t0) - meanU;

            sumWDu2 += w * du * du;
            sumWDuDy += w * du * (Math.Log(ratio[i]) - meanY);
        }

        // The spread of ln(t / t0) is measured relative to the total weight, so the test does not
        // depend on the weights' scale. If all times are equal the spread is zero and no slope
        // exists.
        if (!(sumWDu2 > 1e-24 * sumW))
            throw new ArgumentException(
                "A ratio fit needs at least two distinct times that carry weight.",
                nameof(time));

        double slope = sumWDuDy / sumWDu2;
        // The line passes through the weighted means. Example with t0 = 1, unit weights, and
        // points (1, 100) and (4, 50): slope = (ln 50 - ln 100) / ln 4 = -0.5 and lnC = ln 100, so
        // C = 100.
        double lnC = meanY - slope * meanU;

        return (lnC, slope);
    }

    private static void RequireBothSidesOfThePivot(
        IReadOnlyList<double> time,
        IReadOnlyList<double>? weights,
        double t0)
    {
        // Only weighted points count: a zero-weight point says nothing about the slope.
        var before = new HashSet<double>();
        var after = new HashSet<double>();

        for (int i = 0; i < time.Count; i++)
        {
            // The negated comparison skips a NaN weight along with zero ones. The HashSet counts
            // distinct times, because repeated samples at one time cannot fix a slope.
            if (!((weights == null ? 1.0 : weights[i]) > 0.0))
                continue;

            // A point exactly at t0 counts as after, matching the hinge basis.
            if (time[i] < t0)
                before.Add(time[i]);
            else
                after.Add(time[i]);
        }

        if (before.Count < 2)
            throw new ArgumentException(
                "A two-slope ratio fit needs at least two distinct times before the pivot that carry weight.",
                nameof(time));

        if (after.Count < 2)
            throw new ArgumentException(
                "A two-slope ratio fit needs at least two distinct times at or after the pivot that carry weight.",
                nameof(time));
    }

    private static void ValidateHistory(
        IReadOnlyList<double> time,
        IReadOnlyList<double> ratio,
        IReadOnlyList<double>? weights,
        double t0)
    {
        ObservedDataValidator.ValidateInputs(time, ratio, weights);

        DeclineBounds.TimePositive.Validate(t0, nameof(t0));

        for (int i = 0; i < time.Count; i++)
        {
            // The negated comparisons reject NaN as well. The log of zero or of a negative value
            // is not finite.
            if (!(time[i] > 0.0))
                throw new ArgumentException(
                    $"Times must be greater than zero for a log-space ratio fit. Got {time[i]} at index {i}.",
                    nameof(time));

            if (!(ratio[i] > 0.0))
                throw new ArgumentException(
                    $"Ratios must be greater than zero for a log-space ratio fit. Got {ratio[i]} at index {i}; remove zero-ratio points first.",
                    nameof(ratio));
        }
    }
}

/// <summary>
/// Forecasting of a secondary phase implied by a power-law ratio against a primary decline.
/// </summary>
/// <remarks>
/// This is deliberately not a <see cref="DeclineModelBase"/>. <see cref="Rate"/> is a
/// pointwise product of the primary rate and the ratio, and <see cref="Cumulative"/> is its
/// time-integral, computed piecewise with <see cref="DeclineQuadrature"/>.
/// </remarks>
public static class SecondaryPhaseForecast
{
    /// <summary>
    /// Secondary rate at a given time: primary rate times the ratio, q_secondary =
    /// q_primary * R(t).
    /// </summary>
    /// <param name="primary">Primary decline, e.g. an Arps or FPP model.</param>
    /// <param name="ratio">Power-law ratio of the secondary to the primary.</param>
    /// <param name="time">Time. Must be non-negative.</param>
    public static double Rate(DeclineModelBase primary, PowerLawRatio ratio, double time)
    {
        ArgumentNullException.ThrowIfNull(primary);
        ArgumentNullException.ThrowIfNull(ratio);

        return ratio.SecondaryRate(primary.Rate(time), time);
    }

    /// <summary>
    /// Secondary rate at each of a set of times.
    /// </summary>
    public static double[] Rates(DeclineModelBase primary, PowerLawRatio ratio, IReadOnlyList<double> times)
    {
        ArgumentNullException.ThrowIfNull(times);

        var result = new double[times.Count];

        for (int i = 0; i < result.Length; i++)
            result[i] = Rate(primary, ratio, times[i]);

        return result;
    }

    /// <summary>
    /// Cumulative secondary volume at <c>time</c>: the integral over (0, time] of
    /// q_primary(t) * R(t). <c>time = 0</c> returns 0.
    /// </summary>
    /// <remarks>
    /// The integral is split at <see cref="PowerLawRatio.T0"/> where the slope changes and
    /// at every time the ratio meets a clipping bound. At t = 0 a ratio with a negative
    /// exponent and no upper bound contributes 0. For a pre-pivot exponent of -1 or less
    /// without an upper bound the integral diverges and an exception is thrown.
    /// </remarks>
    public static double Cumulative(DeclineModelBase primary, PowerLawRatio ratio, double time)
    {
        ArgumentNullException.ThrowIfNull(primary);
        ArgumentNullException.ThrowIfNull(ratio);

        DeclineBounds.Time.Validate(time, nameof(time));

        // ∫ t^M0 dt from 0 diverges when M0 <= -1, so this is checked before any quadrature. With
        // a ceiling the ratio near 0 is held at MaxRatio and the integrand stays bounded, so the
        // same exponent is accepted.
        if (ratio.M0 <= -1.0 && ratio.MaxRatio == null)
        {
            string which = ratio.M0 == ratio.M ? $"m = {ratio.M}" : $"m0 = {ratio.M0}";
            throw new ArgumentException(
                $"The secondary cumulative diverges at t = 0 for a ratio exponent of -1 or less. Got {which}.",
                nameof(ratio));
        }

        // The integrand has a kink at T0 when the slope changes and at every clip time, so each
        // piece between breakpoints is smooth for the quadrature.
        List<double> breakpoints = Breakpoints(ratio, time);

        if (breakpoints.Count == 0)
        {
            double whole = DeclineQuadrature.Integrate(Integrand, time);

            DeclineBounds.Volume.Validate(whole, "cumulative");

            return whole;
        }

        double result = 0.0;
        double previous = 0.0;

        // Every breakpoint is strictly below time, so the appended end never produces an empty
        // last piece.
        foreach (double next in breakpoints.Append(time))
        {
            // The first piece is integrated from 0.
            result += previous == 0.0
                ? DeclineQuadrature.Integrate(Integrand, next)
                : DeclineQuadrature.Integrate(Integrand, previous, next);

            previous = next;
        }

        DeclineBounds.Volume.Validate(result, "cumulative");

        return result;

        // A ratio that diverges at t = 0 without an upper bound contributes nothing there.
        double Integrand(double t)
        {
            if (t > 0.0)
                return primary.Rate(t) * ratio.Ratio(t);

            // Ratio(0) would throw here. For -1 < M0 < 0 the singularity at 0 is integrable and
            // the integral does not depend on the value at a single endpoint, so 0 is returned in
            // place of the infinite one.
            if (ratio.M0 < 0.0 && !ratio.MaxRatio.HasValue)
                return 0.0;

            return primary.Rate(0.0) * ratio.Ratio(0.0);
        }
    }

    /// <summary>T0 and every clip time strictly inside (0, time), ascending.</summary>
    private static List<double> Breakpoints(PowerLawRatio ratio, double time)
    {
        var times = new List<double>();

        // The pivot is a breakpoint only where the slope actually changes.
        if (ratio.M0 != ratio.M && ratio.T0 > 0.0 && ratio.T0 < time)
            times.Add(ratio.T0);

        foreach (double clipTime in ratio.ClampSwitchTimes())
        {
            if (clipTime > 0.0 && clipTime < time)
                times.Add(clipTime);
        }

        times.Sort();

        return times;
    }
}

/// <summary>
/// Two connected log-log slopes for a power-law ratio history, with the bend at a fixed pivot
/// time and continuity across that bend.
/// </summary>
/// <remarks>
/// The curve is two lines in log-log space that meet at <c>t = T0</c>: <c>M0</c> applies
/// before <c>T0</c> and <c>M</c> at and after it, both sharing the scale <c>lnC</c>.
/// </remarks>
internal sealed class TwoSlopePowerLawRatioCurve : DeclineModelBase
{
    private readonly double _t0;

    public TwoSlopePowerLawRatioCurve(double lnC, double m0, double m, double t0)
        : base([lnC, m0, m])
    {
        _t0 = t0;
    }

    public override double Rate(double time)
    {
        // The strict < matches PowerLawRatio.Ratio, so the fitted curve and the model built from
        // it agree at T0. At T0 the log term is 0 and both slopes give exp(lnC).
        double exponent = time < _t0 ? Parameters[1] : Parameters[2];
        return Math.Exp(Parameters[0] + exponent * Math.Log(time / _t0));
    }

    public override string GetParameters() =>
        $"lnC = {Parameters[0]}, M0 = {Parameters[1]}, M = {Parameters[2]}, T0 = {_t0}";
}
