using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Envelopes;

/// <summary>
/// Phase-envelope calculator based on a temperature sweep of saturation calculations.
/// </summary>
public class TemperatureSweepEnvelopeCalculator : IPhaseEnvelopeCalculator
{
    /// <summary>
    /// Parameter-free default instance.
    /// </summary>
    public static TemperatureSweepEnvelopeCalculator Default { get; } = new();

    /// <inheritdoc />
    public string Name => "Temperature Sweep";

    #region Pure components

    /// <summary>
    /// Whether <paramref name="mixture"/> has exactly one component with a positive mole fraction.
    /// </summary>
    internal static bool IsSingleComponent(Mixture mixture)
    {
        return mixture.MoleFractionsArray.Count(zi => zi > 0) == 1;
    }

    /// <summary>
    /// Exact phase loci of a pure component: the vapor–liquid coexistence curve below the critical point.
    /// </summary>
    /// <remarks>
    /// A single component has no phase split, so the mixture path would return an empty envelope. Its
    /// bubble and dew curves coincide with the saturation-pressure curve, which is swept up to the
    /// critical temperature and closed at the component's critical point.
    /// </remarks>
    internal static PhaseEnvelopeResult PureComponent(CubicEoS eos, Mixture mixture, PhaseEnvelopeOptions options)
    {
        // The caller guarantees exactly one positive mole fraction, so the index is never -1 here.
        // Components with zero or negative fractions are ignored.
        Component component = mixture.ComponentsArray[Array.FindIndex(mixture.MoleFractionsArray, zi => zi > 0)];
        FlashCalculator flash = new(eos, mixture, FlashOptions.TwoPhase);

        // The sweep starts no lower than half the critical temperature and stops short of it; the
        // component's critical point is appended after the sweep.
        double tSweepStart = Math.Max(options.Tmin, component.Tc * 0.5);
        // The negated comparison also catches a NaN start, which Math.Max passes through. A start
        // at or above Tc falls back to half of Tc.
        if (!(tSweepStart < component.Tc))
            tSweepStart = component.Tc * 0.5;

        // At least two intervals; for example, 100 requested points give 50 intervals.
        int intervals = Math.Max(2, options.NumberOfPoints / 2);
        List<double> temperatures = new(intervals + 1);
        List<double> pressures = new(intervals + 1);

        // A temperature without a saturation pressure is recorded as a gap; the same record serves both
        // branches, since they coincide for a single component.
        SampledBranchGaps gaps = new();
        for (int i = 0; i < intervals; i++)
        {
            // The index stops at intervals - 1, so Tc itself is never sampled. For example, a
            // start of 150 K, Tc of 300 K and 50 intervals give 3 K steps ending at 297 K.
            double temperature = tSweepStart + (component.Tc - tSweepStart) * i / intervals;

            if (!flash.TrySaturationPressure(temperature, out double pressure))
            {
                gaps.Add(temperature, "no saturation pressure");
                continue;
            }

            // A pressure that is non-positive, NaN or at or above Pmax is skipped without being
            // recorded as a gap.
            if (!(pressure > 0) || !(pressure < options.Pmax))
                continue;

            temperatures.Add(temperature);
            pressures.Add(pressure);
        }

        // The reports are built before the critical point is appended, so the sampled count covers
        // sweep points only. Every recorded gap counts as dropped.
        SampledBranchGaps.BranchReport bubble = gaps.Report("Bubble", temperatures.Count, _ => false);
        SampledBranchGaps.BranchReport dew = gaps.Report("Dew", temperatures.Count, _ => false);

        // Close the curve at the component's critical point.
        if (component.Pc < options.Pmax)
        {
            temperatures.Add(component.Tc);
            pressures.Add(component.Pc);
        }

        if (temperatures.Count == 0)
            return SampledBranchGaps.Annotate(PhaseEnvelopeResult.Empty, bubble, dew);

        double[] temperatureArray = temperatures.ToArray();
        double[] pressureArray = pressures.ToArray();

        // Temperatures ascend, so the last entry has the highest temperature; it is also taken as
        // the pressure maximum.
        double maxTemperature = temperatureArray[^1];
        double maxPressure = pressureArray[^1];

        return SampledBranchGaps.Annotate(
            new PhaseEnvelopeResult(
                temperatureArray,
                pressureArray,
                temperatureArray.ToArray(),
                pressureArray.ToArray(),
                maxTemperature,
                maxPressure,
                maxTemperature,
                maxPressure,
                component.Tc,
                component.Pc),
            bubble,
            dew);
    }

    #endregion

    /// <inheritdoc />
    public PhaseEnvelopeResult Calculate(CubicEoS eos, Mixture mixture, PhaseEnvelopeOptions options)
    {
        if (IsSingleComponent(mixture))
            return PureComponent(eos, mixture, options);

        Component[] components = mixture.ComponentsArray;
        Saturation saturation = new(eos, mixture) { EdgeWidth = 1e-7 };

        double tmin = RoundGridEnvelopeCalculator.ApplicableTmin(components, options.Tmin);
        double tmax = RoundGridEnvelopeCalculator.ApplicableTmax(components);

        // At least 1, so the step division below never divides by zero. The loop is inclusive and
        // yields numberOfPoints + 1 samples, from tmin to tmax.
        int numberOfPoints = Math.Max(1, options.NumberOfPoints);

        // The calculated critical point is reported with the envelope; the join temperature separates the
        // upper edge of the dew curve from its second edge.
        double criticalTemperature = 0;
        double criticalPressure = 0;
        if (options.CriticalPointSolver is { } solver)
        {
            var calculated = solver.Calculate(eos, mixture);
            if (calculated.Converged)
            {
                criticalTemperature = calculated.Tc;
                criticalPressure = calculated.Pc;
            }
        }

        bool hasJoin = RoundGridEnvelopeCalculator.TryResolveEnvelopeCritical(
            eos, mixture, options.CriticalPointSolver, out double joinTemperature, out double joinPressure);

        // The floor applies only to the dew edges, not to the bubble curve.
        double floor = options.Pstart > 0 ? options.Pstart : 0;

        List<(double T, double P)> bubble = new();
        Dictionary<double, double> dewUpper = new();
        Dictionary<double, double> dewArm = new();
        SampledBranchGaps bubbleGaps = new();
        SampledBranchGaps dewGaps = new();

        // A value of 0 means no point has been accepted yet, so the first point skips the
        // continuity check.
        double previousPressure = 0;
        double maxPressureSeen = 0;
        int pastMaxCount = 0;

        for (int i = 0; i <= numberOfPoints; i++)
        {
            double temperature = tmin + (tmax - tmin) * i / numberOfPoints;

            SaturationResult? bubblePoint = null;
            string? bubbleCause = null;
            bool bubbleKept = false;
            try
            {
                SaturationResult result = saturation.BubbleP(temperature);
                bubblePoint = result;

                // A pressure at or above Pmax leaves the cause null, so it is never reported as a
                // gap.
                if (!result.Converged || !(result.P > 0))
                    bubbleCause = SampledBranchGaps.NotConverged;

                if (result.Converged && result.P > 0 && result.P < options.Pmax)
                {
                    // Bubble pressure rises along the bubble branch up to its maximum, then falls. Once
                    // the sweep is far past that maximum, further points are rejected.
                    if (result.P > maxPressureSeen)
                    {
                        maxPressureSeen = result.P;
                        pastMaxCount = 0;
                    }
                    else if (result.P < maxPressureSeen * 0.95)
                    {
                        pastMaxCount++;
                    }

                    // A point far from the last accepted one is rejected as a jump to another curve.
                    bool continuous = previousPressure == 0
                        || (result.P > previousPressure * 0.3 && result.P < previousPressure * 3.0);
                    if (!continuous)
                        bubbleCause = SampledBranchGaps.OutsideContinuityBand;

                    // The ??= keeps a continuity cause that is already set. The counter resets
                    // only on a new maximum.
                    if (pastMaxCount > 10)
                    {
                        continuous = false;
                        bubbleCause ??= "more than 10 points past the maximum bubble pressure";
                    }

                    if (continuous)
                    {
                        bubble.Add((temperature, result.P));
                        previousPressure = result.P;
                        bubbleKept = true;
                    }
                }
            }
            catch (Exception ex) when (ex is ArgumentException or ArithmeticException)
            {
                bubbleCause = SampledBranchGaps.Cause(ex);
            }

            // The dew curve is sampled at both of its edges.
            try
            {
                if (saturation.TryDewEdges(
                    temperature,
                    out double upperEdge,
                    out double lowerEdge,
                    out _,
                    bubblePoint))
                {
                    if (upperEdge > 0 && upperEdge >= floor && upperEdge < options.Pmax)
                        dewUpper[temperature] = upperEdge;

                    // The second edge is kept only above the join temperature.
                    if (hasJoin && temperature > joinTemperature && lowerEdge > 0 && lowerEdge >= floor
                        && lowerEdge < options.Pmax)
                    {
                        dewArm[temperature] = lowerEdge;
                    }

                    // Bubble gaps are recorded only when the dew edges were found, a join exists,
                    // and the temperature is at or below the join. Failures elsewhere go
                    // unreported.
                    if (hasJoin && temperature <= joinTemperature + 1e-9 && !bubbleKept
                        && bubbleCause != null)
                    {
                        bubbleGaps.Add(temperature, bubbleCause);
                    }
                }
            }
            catch (Exception ex) when (ex is ArgumentException or ArithmeticException)
            {
                // Only exceptions are recorded as dew gaps; a false return from TryDewEdges is
                // not.
                dewGaps.Add(temperature, SampledBranchGaps.Cause(ex));
            }
        }

        IReadOnlyList<(double T, double P)> dew = RoundGridEnvelopeCalculator.AssembleDewPath(
            dewUpper, dewArm, null, null);

        SampledBranchGaps.BranchReport bubbleReport = bubbleGaps.Report(
            "Bubble", bubble.Count(p => !hasJoin || p.T <= joinTemperature + 1e-9), _ => false);
        SampledBranchGaps.BranchReport dewReport = dewGaps.Report("Dew", dewUpper.Count, _ => false);

        List<(double T, double P)> curve = bubble.Concat(dew).ToList();
        // Checked before First(), which would throw on an empty curve.
        if (curve.Count == 0)
            return SampledBranchGaps.Annotate(PhaseEnvelopeResult.Empty, bubbleReport, dewReport);

        // OrderByDescending is stable, so ties go to the earliest point, and bubble points come
        // before dew points.
        var pressureMax = curve.OrderByDescending(p => p.P).First();
        var temperatureMax = curve.OrderByDescending(p => p.T).First();

        return SampledBranchGaps.Annotate(
            new PhaseEnvelopeResult(
                bubble.Select(p => p.T).ToArray(),
                bubble.Select(p => p.P).ToArray(),
                dew.Select(p => p.T).ToArray(),
                dew.Select(p => p.P).ToArray(),
                pressureMax.T,
                pressureMax.P,
                temperatureMax.T,
                temperatureMax.P,
                criticalTemperature,
                criticalPressure),
            bubbleReport,
            dewReport);
    }
}
