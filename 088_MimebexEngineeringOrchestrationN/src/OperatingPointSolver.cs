/*
 * Finds the rates at which an inflow curve and a lift curve agree. It evaluates trial rates spread
 * evenly from zero to the inflow curve's MaximumRate. At each rate, the residual is the inflow
 * rate at the lift curve's required pressure minus the trial rate. Samples that land exactly on
 * zero are recorded directly, and sign changes between neighbouring samples are narrowed by
 * bisection. When a curve throws ArgumentOutOfRangeException at a sample or during refinement, the
 * solver counts a gap rather than aborting. Crossings come back sorted by rate, together with the
 * gap count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Orchestration.Nodal;

public static class OperatingPointSolver
{

    /// <summary>
    /// 201 samples give 200 equal steps, so a maximum of 0.02 m³/s is probed every 0.0001 m³/s.
    /// </summary>
    public const int DefaultSampleCount = 201;

    /// <summary>
    /// Upper bound on bisection halvings; Refine can stop earlier once the midpoint can no longer
    /// be told apart from an endpoint.
    /// </summary>
    public const int RefinementIterations = 100;

    public static OperatingPointResult Solve(
        IInflowCurve inflow,
        ILiftCurve lift,
        int sampleCount = DefaultSampleCount)
    {
        ArgumentNullException.ThrowIfNull(inflow);
        ArgumentNullException.ThrowIfNull(lift);

        // With three samples the rates are zero, half the maximum and the maximum.
        if (sampleCount < 3)
        {
            throw new ArgumentOutOfRangeException(nameof(sampleCount), sampleCount,
                "At least three samples are needed to hold a crossing. Got: " + sampleCount);
        }

        var samples = Sample(inflow, lift, sampleCount);
        var crossings = new List<CurveCrossing>();
        var failures = 0;

        // First pass: a sample whose residual is exactly zero becomes a crossing with zero
        // relative residual and a zero-width bracket. The zero-rate sample is excluded, so the
        // no-flow point is never reported.
        for (var index = 0; index < samples.Count; index++)
        {
            var sample = samples[index];
            if (sample is not null && sample.Residual == 0d && sample.Rate.CubicMetresPerSecond != 0d)
            {
                crossings.Add(new CurveCrossing(
                    sample.Rate,
                    sample.InletPressure,
                    0d,
                    sample.Rate,
                    sample.Rate,
                    IsStable(samples, index)));
            }
        }

        // Second pass: only adjacent pairs with strictly opposite residual signs are bisected.
        // Pairs touching a null sample are skipped, so a sign change across a gap is not searched.
        // Pairs with a zero end were already taken by the first pass, so nothing is reported
        // twice.
        for (var index = 0; index + 1 < samples.Count; index++)
        {
            var lower = samples[index];
            var upper = samples[index + 1];

            if (lower is null || upper is null)
            {
                continue;
            }

            if (lower.Residual == 0d || upper.Residual == 0d || Math.Sign(lower.Residual) == Math.Sign(upper.Residual))
            {
                continue;
            }

            var crossing = Refine(inflow, lift, lower, upper);
            if (crossing is not null)
            {
                crossings.Add(crossing);
            }
            else
            {
                // A bisection that hit a rejected rate adds to the gap count instead of yielding a
                // crossing.
                failures++;
            }
        }

        // The two passes add crossings out of order, so they are sorted by rate here.
        crossings.Sort(static (left, right) =>
            left.Rate.CubicMetresPerSecond.CompareTo(right.Rate.CubicMetresPerSecond));

        // Gaps are the rejected sample points plus the failed refinements.
        var gaps = samples.Count(static sample => sample is null) + failures;
        return new OperatingPointResult(crossings, gaps);
    }

    /// <summary>
    /// Trial rate i is MaximumRate × i/(n−1), so the first sample is zero and the last is the
    /// maximum. A positive residual means the inflow delivers more than the trial rate. A rejected
    /// rate stores null, so list positions still match sample indices.
    /// </summary>
    private static List<SamplePoint?> Sample(IInflowCurve inflow, ILiftCurve lift, int sampleCount)
    {
        var samples = new List<SamplePoint?>(sampleCount);
        var maximum = inflow.MaximumRate.CubicMetresPerSecond;

        for (var index = 0; index < sampleCount; index++)
        {
            // Example: maximum 0.02 m³/s, n 201, index 50 gives 0.02 × 50/200 = 0.005 m³/s.
            var rate = FlowRate.FromCubicMetresPerSecond(maximum * index / (sampleCount - 1));

            try
            {
                var inletPressure = lift.RequiredInletPressure(rate);
                var flowed = inflow.RateAt(inletPressure).CubicMetresPerSecond
                    - rate.CubicMetresPerSecond;

                samples.Add(new SamplePoint(rate, inletPressure, flowed));
            }
            catch (ArgumentOutOfRangeException)
            {
                samples.Add(null);
            }
        }

        return samples;
    }

    /// <summary>
    /// Bisects between two samples of opposite sign, keeping the low end on the side that shares
    /// the lower sample's sign. It returns null as soon as any midpoint evaluation throws. The
    /// stability flag is true when the residual falls from positive to negative as rate rises.
    /// </summary>
    private static CurveCrossing? Refine(
        IInflowCurve inflow,
        ILiftCurve lift,
        SamplePoint lower,
        SamplePoint upper)
    {
        var low = lower.Rate.CubicMetresPerSecond;
        var high = upper.Rate.CubicMetresPerSecond;
        var lowResidual = lower.Residual;

        for (var iteration = 0; iteration < RefinementIterations; iteration++)
        {
            var middle = 0.5 * (low + high);

            // A midpoint equal to an endpoint means the bracket has reached double-precision
            // resolution.
            if (middle == low || middle == high)
            {
                break;
            }

            double middleResidual;
            try
            {
                var middlePressure = lift.RequiredInletPressure(
                    FlowRate.FromCubicMetresPerSecond(middle));
                middleResidual = inflow.RateAt(middlePressure).CubicMetresPerSecond - middle;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }

            // An exact zero collapses the bracket onto the midpoint.
            if (middleResidual == 0d)
            {
                low = middle;
                high = middle;
                lowResidual = 0d;
                break;
            }

            // Same sign as the low end means the root lies above the midpoint.
            if (Math.Sign(middleResidual) == Math.Sign(lowResidual))
            {
                low = middle;
                lowResidual = middleResidual;
            }
            else
            {
                high = middle;
            }
        }

        var rate = 0.5 * (low + high);
        // If the lift curve rejects the final rate, the lower sample's pressure stands in for it.
        var inletPressure = InletPressureAt(lift, rate) ?? lower.InletPressure;

        return new CurveCrossing(
            FlowRate.FromCubicMetresPerSecond(rate),
            inletPressure,
            RelativeResidual(inflow, inletPressure, rate),
            FlowRate.FromCubicMetresPerSecond(low),
            FlowRate.FromCubicMetresPerSecond(high),
            lower.Residual > 0d);
    }

    /// <summary>
    /// Judges an exact-zero sample by its nearest valid neighbours. A negative residual before it
    /// or a positive one after it makes it unstable, and a missing neighbour raises no objection.
    /// Example: before 0.3 and after −0.2 gives true.
    /// </summary>
    private static bool IsStable(List<SamplePoint?> samples, int index)
    {
        var before = NearestResidual(samples, index, -1);
        var after = NearestResidual(samples, index, 1);

        if (before is < 0d || after is > 0d)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Walks outward in the given direction, skipping null samples; returns null if none remain.
    /// </summary>
    private static double? NearestResidual(List<SamplePoint?> samples, int index, int step)
    {
        for (var probe = index + step; probe >= 0 && probe < samples.Count; probe += step)
        {
            var sample = samples[probe];
            if (sample is not null)
            {
                return sample.Residual;
            }
        }

        return null;
    }

    private static Pressure? InletPressureAt(ILiftCurve lift, double rate)
    {
        try
        {
            return lift.RequiredInletPressure(FlowRate.FromCubicMetresPerSecond(rate));
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    /// <summary>
    /// Inflow surplus as a fraction of the rate, with a zero rate giving zero instead of dividing
    /// by it. Example: inflow 0.0101 at rate 0.01 gives 0.01.
    /// </summary>
    private static double RelativeResidual(IInflowCurve inflow, Pressure pressure, double rate)
    {
        if (rate == 0d)
        {
            return 0d;
        }

        return (inflow.RateAt(pressure).CubicMetresPerSecond - rate) / rate;
    }

    /// <summary>
    /// Residual is inflow rate minus trial rate, in cubic metres per second.
    /// </summary>
    private sealed record SamplePoint(FlowRate Rate, Pressure InletPressure, double Residual);
}
