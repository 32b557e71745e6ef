using MathNet.Numerics.Interpolation;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.AL.ESP;

/// <summary>
/// Pump performance-curve lookup and interpolation.
/// Interpolation uses a natural cubic spline. By default extrapolation beyond the
/// catalogue range is refused; see <see cref="InterpolateHead(double,double[],double[],bool)"/>.
/// </summary>
public static class Curve
{
    /// <summary>The inclusive flow-rate range the catalogue spans.</summary>
    /// <returns>Two-element array: minimum and maximum flow rate in the input units.</returns>
    /// <param name="curveFlowRates">Flow rates of the curve, strictly ascending.</param>
    public static double[] CatalogueRange(double[] curveFlowRates)
    {
        // Validation runs first so that index 0 and ^1 exist and, because the rates are strictly
        // ascending, are the minimum and maximum.
        ValidateFlowRates(curveFlowRates);
        ValidateAscending(curveFlowRates);
        return new[] { curveFlowRates[0], curveFlowRates[^1] };
    }

    /// <summary>
    /// Interpolates head at a given flow rate on a single stage; flow rate must lie within the catalogue.
    /// </summary>
    /// <returns>Head at the flow rate, in the catalogue's input units.</returns>
    /// <param name="flowRate">Flow rate at which to evaluate (same units as in the curve).</param>
    /// <param name="curveFlowRates">Flow rates of the curve, strictly ascending.</param>
    /// <param name="curveHeads">Column values of the curve, same length as curveFlowRates.</param>
    public static double InterpolateHead(double flowRate, double[] curveFlowRates, double[] curveHeads) =>
        InterpolateHead(flowRate, curveFlowRates, curveHeads, extrapolate: false);

    /// <summary>
    /// Interpolates head at a given flow rate on a single stage, optionally extrapolating outside the
    /// catalogue.
    /// </summary>
    /// <returns>Head at the flow rate, in the catalogue's input units.</returns>
    /// <param name="flowRate">Flow rate at which to evaluate (same units as in the curve).</param>
    /// <param name="curveFlowRates">Flow rates of the curve, strictly ascending.</param>
    /// <param name="curveHeads">Column values of the curve, same length as curveFlowRates.</param>
    /// <param name="extrapolate">
    /// When true, flow rates outside the catalogue range return a linear continuation of the spline
    /// tangent at the nearest endpoint; when false, an out-of-catalogue flow rate is an error.
    /// </param>
    public static double InterpolateHead(double flowRate, double[] curveFlowRates, double[] curveHeads, bool extrapolate)
    {
        // Validation comes before any spline is built: at least two points, equal-length columns,
        // and strictly ascending flow rates.
        ValidateCurveData(curveFlowRates, curveHeads);

        if (!extrapolate)
        {
            // Throws outside [first, last] of the catalogue. A NaN flow rate also throws here,
            // because every comparison with NaN is false.
            EnsureInSupport(flowRate, curveFlowRates);
            return CubicSpline.InterpolateNatural(curveFlowRates, curveHeads).Interpolate(flowRate);
        }

        // Any finite, non-negative rate is accepted here, including 0 when it lies below the first
        // catalogue point.
        EnsureFiniteNonNegative(flowRate);
        var spline = CubicSpline.InterpolateNatural(curveFlowRates, curveHeads);
        if (!IsInSupport(flowRate, curveFlowRates))
        {
            // Outside the catalogue the head follows the endpoint tangent and is floored at 0.
            // With head 100 at Q=1000 and slope -0.2, Q=1600 gives -20, so 0 is returned.
            return Math.Max(0, ExtendFromEndPoint(spline, flowRate, curveFlowRates));
        }
        return spline.Interpolate(flowRate);
    }

    /// <summary>
    /// Interpolates pump efficiency at a given flow rate on a single stage; flow rate must lie within the catalogue.
    /// </summary>
    /// <returns>Efficiency as a fraction in (0, 1].</returns>
    /// <param name="flowRate">Flow rate at which to evaluate (same units as in the curve).</param>
    /// <param name="curveFlowRates">Flow rates of the curve, strictly ascending.</param>
    /// <param name="curveEfficiencies">Efficiency column of the curve as fractions in (0, 1].</param>
    public static double InterpolateEfficiency(double flowRate, double[] curveFlowRates, double[] curveEfficiencies) =>
        InterpolateEfficiency(flowRate, curveFlowRates, curveEfficiencies, extrapolate: false);

    /// <summary>
    /// Interpolates pump efficiency at a given flow rate, optionally extrapolating; result is clamped to [0, 1].
    /// </summary>
    /// <returns>Efficiency as a fraction, clamped to [0, 1].</returns>
    /// <param name="flowRate">Flow rate at which to evaluate (same units as in the curve).</param>
    /// <param name="curveFlowRates">Flow rates of the curve, strictly ascending.</param>
    /// <param name="curveEfficiencies">Efficiency column of the curve as fractions in (0, 1].</param>
    /// <param name="extrapolate">See <see cref="InterpolateHead(double,double[],double[],bool)"/>.</param>
    public static double InterpolateEfficiency(
        double flowRate, double[] curveFlowRates, double[] curveEfficiencies, bool extrapolate
    )
    {
        ValidateCurveData(curveFlowRates, curveEfficiencies);
        // Validation and the range check match InterpolateHead, so both entry points reject the
        // same inputs.
        if (extrapolate)
        {
            EnsureFiniteNonNegative(flowRate);
        }
        else
        {
            EnsureInSupport(flowRate, curveFlowRates);
        }
        var spline = CubicSpline.InterpolateNatural(curveFlowRates, curveEfficiencies);
        var result = extrapolate && !IsInSupport(flowRate, curveFlowRates)
            ? ExtendFromEndPoint(spline, flowRate, curveFlowRates)
            : spline.Interpolate(flowRate);
        // Spline values between knots are not bounded by the data, so the [0, 1] clamp applies to
        // interpolated and extrapolated results alike.
        return Math.Max(0, Math.Min(1, result));
    }

    /// <summary>
    /// Interpolates pump power/BHP at a given flow rate on a single stage; flow rate must lie within the catalogue.
    /// </summary>
    /// <returns>Power/BHP at the flow rate, in the catalogue's input units.</returns>
    /// <param name="flowRate">Flow rate at which to evaluate (same units as in the curve).</param>
    /// <param name="curveFlowRates">Flow rates of the curve, strictly ascending.</param>
    /// <param name="curvePowers">Power/BHP column of the curve, same length as curveFlowRates.</param>
    public static double InterpolatePower(double flowRate, double[] curveFlowRates, double[] curvePowers) =>
        InterpolatePower(flowRate, curveFlowRates, curvePowers, extrapolate: false);

    /// <summary>
    /// Interpolates pump power/BHP at a given flow rate, optionally extrapolating; result is clamped to be non-negative.
    /// </summary>
    /// <returns>Power/BHP at the flow rate, clamped to be non-negative.</returns>
    /// <param name="flowRate">Flow rate at which to evaluate (same units as in the curve).</param>
    /// <param name="curveFlowRates">Flow rates of the curve, strictly ascending.</param>
    /// <param name="curvePowers">Power/BHP column of the curve, same length as curveFlowRates.</param>
    /// <param name="extrapolate">See <see cref="InterpolateHead(double,double[],double[],bool)"/>.</param>
    public static double InterpolatePower(
        double flowRate, double[] curveFlowRates, double[] curvePowers, bool extrapolate
    )
    {
        ValidateCurveData(curveFlowRates, curvePowers);
        if (extrapolate)
        {
            EnsureFiniteNonNegative(flowRate);
        }
        else
        {
            EnsureInSupport(flowRate, curveFlowRates);
        }
        var spline = CubicSpline.InterpolateNatural(curveFlowRates, curvePowers);
        var result = extrapolate && !IsInSupport(flowRate, curveFlowRates)
            ? ExtendFromEndPoint(spline, flowRate, curveFlowRates)
            : spline.Interpolate(flowRate);
        // Only a floor of 0 applies; power has no upper clamp.
        return Math.Max(0, result);
    }

    /// <summary>The flow rate at which the curve reaches its maximum efficiency.</summary>
    /// <returns>Flow rate at which the curve reaches its maximum efficiency.</returns>
    /// <param name="curveFlowRates">Flow rates of the curve, strictly ascending.</param>
    /// <param name="curveEfficiencies">Efficiency column of the curve as fractions in (0, 1].</param>
    public static double BestEfficiencyPoint(double[] curveFlowRates, double[] curveEfficiencies)
    {
        ValidateCurveData(curveFlowRates, curveEfficiencies);

        // Grid search over 1001 evenly spaced points of the spline. The catalogue 200..2200 gives
        // a step of 2, so the result is a grid point and not the exact spline maximum.
        var spline = CubicSpline.InterpolateNatural(curveFlowRates, curveEfficiencies);
        var min = curveFlowRates.Min();
        var max = curveFlowRates.Max();
        const int gridPoints = 1000;
        var step = (max - min) / gridPoints;

        var bestFlow = min;
        var bestEff = double.MinValue;
        for (var i = 0; i <= gridPoints; i++)
        {
            var q = min + (i * step);
            var eff = spline.Interpolate(q);
            // A strict comparison keeps the lowest flow rate when grid values tie.
            if (eff > bestEff)
            {
                bestEff = eff;
                bestFlow = q;
            }
        }
        return bestFlow;
    }

    /// <summary>Maximum efficiency (fraction) reached on the curve.</summary>
    /// <returns>Maximum efficiency as a fraction, in (0, 1].</returns>
    /// <param name="curveFlowRates">Flow rates of the curve, strictly ascending.</param>
    /// <param name="curveEfficiencies">Efficiency column of the curve as fractions in (0, 1].</param>
    public static double BestEfficiency(double[] curveFlowRates, double[] curveEfficiencies) =>
        InterpolateEfficiency(BestEfficiencyPoint(curveFlowRates, curveEfficiencies), curveFlowRates, curveEfficiencies);

    /// <summary>
    /// Flow/efficiency window where efficiency >= the given fraction of BEP efficiency (default 80%),
    /// returned as {minRate, bepRate, maxRate}.
    /// </summary>
    /// <returns>Three-element array {minRate, bepRate, maxRate} in the curve's flow units.</returns>
    /// <param name="curveFlowRates">Flow rates of the curve, strictly ascending.</param>
    /// <param name="curveEfficiencies">Efficiency column of the curve as fractions in (0, 1].</param>
    /// <param name="minEfficiencyFraction">Efficiency window as a fraction of the BEP efficiency; defaults to 0.8.</param>
    public static double[] OperatingRange(
        double[] curveFlowRates, double[] curveEfficiencies, double minEfficiencyFraction = 0.8
    )
    {
        ValidateCurveData(curveFlowRates, curveEfficiencies);

        var bepRate = BestEfficiencyPoint(curveFlowRates, curveEfficiencies);
        // The lookup does not extrapolate and clamps to [0, 1], so the window is measured against
        // at most 1.0.
        var bepEff = InterpolateEfficiency(bepRate, curveFlowRates, curveEfficiencies);
        // With BEP efficiency 0.6 and the default 0.8, the threshold is 0.48.
        var minEff = bepEff * minEfficiencyFraction;

        var spline = CubicSpline.InterpolateNatural(curveFlowRates, curveEfficiencies);
        var min = curveFlowRates.Min();
        var max = curveFlowRates.Max();
        const int gridPoints = 1000;
        var step = (max - min) / gridPoints;

        // Scan from the low end for the first flow rate that reaches `minEff`.
        var minRate = min;
        // The window runs from the first qualifying grid point scanning up to the first scanning
        // down. Dips below the threshold between them are not reported, so the result is the outer
        // envelope.
        for (int i = 0; i <= gridPoints; i++)
        {
            var q = min + (i * step);
            if (spline.Interpolate(q) >= minEff)
            {
                minRate = q;
                break;
            }
        }

        // Symmetric scan from the high end, for the first rate still meeting the window.
        var maxRate = max;
        // The scan uses the same grid as the low-end scan, so both bounds land on identical grid
        // points.
        for (var i = gridPoints; i >= 0; i--)
        {
            var q = min + (i * step);
            if (spline.Interpolate(q) >= minEff)
            {
                maxRate = q;
                break;
            }
        }

        return [minRate, bepRate, maxRate];
    }

    /// <summary>Whether a flow rate lies within an explicit inclusive range.</summary>
    /// <returns>True when flowRate is within [minRate, maxRate] inclusive.</returns>
    /// <param name="flowRate">Flow rate to test, in the same units as the range bounds.</param>
    /// <param name="minRate">Inclusive lower bound of the range.</param>
    /// <param name="maxRate">Inclusive upper bound of the range.</param>
    public static bool IsInRange(double flowRate, double minRate, double maxRate) =>
        flowRate >= minRate && flowRate <= maxRate;

    /// <summary>
    /// Classifies an operating flow rate against the curve's 80 percent-efficiency window.
    /// </summary>
    /// <returns>One of "Critical", "Low", "High", "Optimal" or "Acceptable".</returns>
    /// <param name="flowRate">Operating flow rate to classify, in the curve's flow units.</param>
    /// <param name="curveFlowRates">Flow rates of the curve, strictly ascending.</param>
    /// <param name="curveEfficiencies">Efficiency column of the curve as fractions in (0, 1].</param>
    public static string RangeStatus(double flowRate, double[] curveFlowRates, double[] curveEfficiencies)
    {
        var range = OperatingRange(curveFlowRates, curveEfficiencies);
        var minRate = range[0];
        var bepRate = range[1];
        var maxRate = range[2];

        var min = curveFlowRates.Min();
        var max = curveFlowRates.Max();

        // This is checked before Low/High so that far-off rates are reported as Critical.
        // Catalogue 500..3000 gives Critical below 400 or above 3600.
        if (flowRate < min * 0.8 || flowRate > max * 1.2)
        {
            return "Critical";
        }

        if (flowRate < minRate)
        {
            return "Low";
        }

        if (flowRate > maxRate)
        {
            return "High";
        }

        // Relative deviation from BEP. With BEP 1500 and flow 1620 the deviation is 0.08, so the
        // status is Optimal.
        var deviationFromBep = Math.Abs(flowRate - bepRate) / bepRate;
        return deviationFromBep < 0.1 ? "Optimal" : "Acceptable";
    }

    /// <summary>Generates head for a set of flow rates.</summary>
    /// <returns>Interpolated head, one value per flow rate.</returns>
    /// <param name="flowRates">Flow rates to evaluate.</param>
    /// <param name="curveFlowRates">Flow rates of the curve, strictly ascending.</param>
    /// <param name="curveHeads">Column values of the curve, same length as curveFlowRates.</param>
    public static double[] InterpolateHeads(double[] flowRates, double[] curveFlowRates, double[] curveHeads) =>
        [.. flowRates.Select(q => InterpolateHead(q, curveFlowRates, curveHeads))];

    /// <summary>
    /// Generates the full pump curve (head, efficiency, and power) for a set of flow rates.
    /// </summary>
    /// <returns>One generated point per requested flow rate.</returns>
    /// <param name="flowRates">Flow rates to evaluate.</param>
    /// <param name="curveFlowRates">Flow rates of the curve, strictly ascending.</param>
    /// <param name="curveHeads">Column values of the curve, same length as curveFlowRates.</param>
    /// <param name="curveEfficiencies">Efficiency column of the curve as fractions in (0, 1].</param>
    /// <param name="curvePowers">Power/BHP column of the curve, same length as curveFlowRates.</param>
    public static PumpCurvePoint[] GenerateCurve(
        double[] flowRates, double[] curveFlowRates, double[] curveHeads,
        double[] curveEfficiencies, double[] curvePowers
    ) =>
        [.. flowRates.Select(q => new PumpCurvePoint
        {
            FlowRate = q,
            Head = InterpolateHead(q, curveFlowRates, curveHeads),
            Efficiency = InterpolateEfficiency(q, curveFlowRates, curveEfficiencies),
            Power = InterpolatePower(q, curveFlowRates, curvePowers),
        })];

    /// <summary>
    /// Finds the operating point where a pump's head/flow curve intersects a system (TDH) curve.
    /// </summary>
    /// <returns>A two-element array {flowRate, head} at the intersection, or null when no intersection is found.</returns>
    /// <param name="pumpFlowRates">Flow rates of the pump curve, strictly ascending.</param>
    /// <param name="pumpHeads">Head column of the pump curve.</param>
    /// <param name="systemFlowRates">Flow rates of the system curve (typically TDH), strictly ascending.</param>
    /// <param name="systemHeads">Head column of the system curve.</param>
    public static double[]? FindOperatingPoint(
        double[] pumpFlowRates, double[] pumpHeads, double[] systemFlowRates, double[] systemHeads
    )
    {
        var pumpSpline = CubicSpline.InterpolateNatural(pumpFlowRates, pumpHeads);
        var systemSpline = CubicSpline.InterpolateNatural(systemFlowRates, systemHeads);

        // Only the flow range both curves share is searched. When the ranges do not overlap, the
        // result is null.
        var min = Math.Max(pumpFlowRates.Min(), systemFlowRates.Min());
        var max = Math.Min(pumpFlowRates.Max(), systemFlowRates.Max());

        if (min >= max)
        {
            return null;
        }

        const int gridPoints = 1000;
        var step = (max - min) / gridPoints;

        double? opFlow = null;
        var minDiff = double.MaxValue;

        // Picks the grid point with the smallest absolute head gap rather than a sign change. On
        // ties the lowest flow wins.
        for (var i = 0; i <= gridPoints; i++)
        {
            var q = min + (i * step);
            var pumpHead = pumpSpline.Interpolate(q);
            var systemHead = systemSpline.Interpolate(q);
            var diff = Math.Abs(pumpHead - systemHead);

            if (diff < minDiff)
            {
                minDiff = diff;
                opFlow = q;
            }
        }

        // The match is accepted only if the best gap is under 10 head units. The head returned is
        // the pump curve's value at that flow.
        if (opFlow is not null && minDiff < 10) // Within 10 ft tolerance
        {
            var opHead = pumpSpline.Interpolate(opFlow.Value);
            return [opFlow.Value, opHead];
        }

        return null;
    }

    /// <summary>Ratio of the operating frequency to the catalogue reference frequency: f / fref (Hz).</summary>
    public static double SpeedRatio(double frequency, double referenceFrequency)
    {
        // Both frequencies pass the same bounds check before dividing. A 50 Hz operating frequency
        // against a 60 Hz reference gives 0.8333.
        EspBounds.Frequency.Validate(frequency, nameof(frequency));
        EspBounds.Frequency.Validate(referenceFrequency, nameof(referenceFrequency));
        return frequency / referenceFrequency;
    }

    /// <summary>
    /// Head at (flowRate, frequency) on the catalogue curve measured at referenceFrequency.
    /// Affinity laws run in both directions: the curve is re-sampled at flowRate divided by the
    /// speed ratio, and the head is scaled up by the ratio squared.
    /// </summary>
    public static double HeadAtFrequency(
        double flowRate, double frequency, double referenceFrequency,
        double[] curveFlowRates, double[] curveHeads)
    {
        var ratio = SpeedRatio(frequency, referenceFrequency);
        // At ratio 0.8333, an operating flow of 1000 is looked up at 1200 on the catalogue. The
        // lookup does not extrapolate, so a lower frequency runs past the catalogue top sooner. A
        // catalogue head of 100 becomes 69.4.
        var head = InterpolateHead(flowRate / ratio, curveFlowRates, curveHeads);
        return ratio * ratio * head;
    }

    /// <summary>
    /// Flow rate achievable at frequency, from a known single-stage head: H_ref deflated by the speed
    /// ratio squared gives the equivalent reference-speed head, the curve is inverted for Q' there,
    /// and Q' is scaled by the speed ratio back to the operating flow.
    /// </summary>
    public static double QAtFrequency(
        double headPerStage, double frequency, double referenceFrequency,
        double[] curveFlowRates, double[] curveHeads)
    {
        var ratio = SpeedRatio(frequency, referenceFrequency);
        // At ratio 0.8333, a head of 50 per stage maps to 72 at the reference speed. If the curve
        // gives 1100 there, 916.7 is returned.
        var equivalentHeadAtRatedSpeed = headPerStage / (ratio * ratio);
        var qAtRatedSpeed = RateAtHead(equivalentHeadAtRatedSpeed, curveFlowRates, curveHeads);
        return ratio * qAtRatedSpeed;
    }

    /// <summary>
    /// Pump (shaft) power at (flowRate, frequency) on the catalogue curve measured at referenceFrequency:
    /// power scales with the cube of the speed ratio under the same affinity laws as head.
    /// </summary>
    public static double PowerAtFrequency(
        double flowRate, double frequency, double referenceFrequency,
        double[] curveFlowRates, double[] curvePowers)
    {
        var ratio = SpeedRatio(frequency, referenceFrequency);
        var power = InterpolatePower(flowRate / ratio, curveFlowRates, curvePowers);
        // The cube of 0.8333 is 0.5787, so a catalogue power of 10 becomes 5.79.
        return ratio * ratio * ratio * power;
    }

    private static double RateAtHead(double targetHead, double[] curveFlowRates, double[] curveHeads)
    {
        ValidateCurveData(curveFlowRates, curveHeads);
        var spline = CubicSpline.InterpolateNatural(curveFlowRates, curveHeads);
        const int gridPoints = 1000;
        // The flow rates were validated as ascending, so the first and last entries are the
        // catalogue bounds.
        var min = curveFlowRates[0];
        var max = curveFlowRates[^1];
        var step = (max - min) / gridPoints;

        var previousFlow = min;
        var previousHead = spline.Interpolate(previousFlow);
        // The head at the lowest catalogue flow is taken as the ceiling; a target above it throws.
        if (targetHead > previousHead)
        {
            throw new ArgumentOutOfRangeException(
                nameof(targetHead), targetHead,
                "Head is above the shutoff head of the curve.");
        }
        // Scans upward for the first grid step whose head has fallen to the target. When the curve
        // crosses more than once, the crossing at the lowest flow is returned.
        for (var i = 1; i <= gridPoints; i++)
        {
            var flowRate = curveFlowRates[0] + (i * step);
            var head = spline.Interpolate(flowRate);
            if (head <= targetHead)
            {
                var leftBound = previousFlow;
                var rightBound = flowRate;
                // Bisection keeps head > target on the left and head <= target on the right. Sixty
                // halvings shrink one grid step far below double precision.
                for (var iteration = 0; iteration < 60; iteration++)
                {
                    var midpoint = 0.5 * (leftBound + rightBound);
                    if (spline.Interpolate(midpoint) > targetHead)
                    {
                        leftBound = midpoint;
                    }
                    else
                    {
                        rightBound = midpoint;
                    }
                }
                return 0.5 * (leftBound + rightBound);
            }
            previousFlow = flowRate;
            previousHead = head;
        }
        // No grid point reached the target, so it lies below the head at the highest catalogue
        // flow.
        throw new ArgumentOutOfRangeException(
            nameof(targetHead), targetHead,
            "Head is below the lowest head on the curve.");
    }

    private static void EnsureInSupport(double flowRate, double[] curveFlowRates)
    {
        if (!IsInSupport(flowRate, curveFlowRates))
        {
            throw new ArgumentOutOfRangeException(
                nameof(flowRate), flowRate, "Flow rate is outside the catalogue support.");
        }
    }

    private static void EnsureFiniteNonNegative(double flowRate)
    {
        // The explicit NaN test is needed because NaN < 0 is false and would otherwise pass.
        if (double.IsNaN(flowRate) || double.IsInfinity(flowRate) || flowRate < 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(flowRate), flowRate, "Flow rate must be finite and non-negative.");
        }
    }

    private static bool IsInSupport(double flowRate, double[] curveFlowRates)
    {
        // Bounds are inclusive. NaN compares false and is therefore treated as out of support.
        return flowRate >= curveFlowRates[0] && flowRate <= curveFlowRates[^1];
    }

    private static double ExtendFromEndPoint(CubicSpline spline, double flowRate, double[] curveFlowRates)
    {
        // Callers invoke this only for out-of-support rates, so a rate that is not below the first
        // point is above the last.
        var lower = flowRate < curveFlowRates[0];
        var endPoint = lower ? curveFlowRates[0] : curveFlowRates[^1];
        var value = spline.Interpolate(endPoint);
        // A natural spline has zero second derivative at its ends, so this straight line joins it
        // smoothly in value, slope and curvature.
        var slope = spline.Differentiate(endPoint);
        return value + (slope * (flowRate - endPoint));
    }

    private static void ValidateCurveData(double[] flowRates, double[] values)
    {
        ValidateFlowRates(flowRates);
        // The flow-rate array is checked before the values so that its Length can be read here.
        if (values == null || values.Length != flowRates.Length)
        {
            throw new ArgumentException("Values array must have same length as flow rates.", nameof(values));
        }
        // Equal or descending rates are rejected because the spline needs distinct, ordered knots.
        ValidateAscending(flowRates);
    }

    private static void ValidateFlowRates(double[] flowRates)
    {
        if (flowRates == null || flowRates.Length < 2)
        {
            throw new ArgumentException("Flow rates array must contain at least 2 points.", nameof(flowRates));
        }
    }

    private static void ValidateAscending(double[] flowRates)
    {
        for (var i = 1; i < flowRates.Length; i++)
        {
            if (flowRates[i] <= flowRates[i - 1])
            {
                throw new ArgumentException("Flow rates must be in strictly ascending order.", nameof(flowRates));
            }
        }
    }
}

/// <summary>
/// A single point on a pump performance curve.
/// </summary>
public record PumpCurvePoint
{
    /// <summary>Flow rate at this curve point.</summary>
    public double FlowRate { get; init; }

    /// <summary>Head at this curve point.</summary>
    public double Head { get; init; }

    /// <summary>Pump efficiency at this flow rate, as a fraction in (0, 1].</summary>
    public double Efficiency { get; init; }

    /// <summary>Power/BHP at this flow rate.</summary>
    public double Power { get; init; }
}
