/*
 * Computes the pressure drop seen at an observation well a distance r from an active well, using
 * the infinite homogeneous reservoir solution pD(tD, rD) scaled to field units. A constant rate is
 * used directly. A rate history is reduced to its rate changes, each applied from its own start
 * time and summed by superposition. The Evaluate overloads validate their inputs once, call the
 * matching PressureDrop at every sorted time, and wrap the points through CreateSeries with the
 * radius, rD = r/rw and fixed unit labels. PressureDrop validates again on each call because it is
 * also public.
 */
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA;
using Mimebex.Engineering.PTA.MathFunctions;
using Mimebex.Engineering.PTA.Models;

namespace Mimebex.Engineering.PTA.TestTypes;

public static class InterferenceTest
{
    public const string DefaultPressureUnit = "psi";
    public const string DefaultRateUnit = "STB/d";
    public const string DefaultTimeUnit = "h";

    /// <summary>
    /// Single-rate observation-well pressure drop at radius r:
    ///
    ///   DeltaP_o = pD(tD, rD) · (141.2 q Bμ) / (k h)
    ///
    /// with the infinite homogeneous reservoir pD evaluated at rD = r / rw.
    /// </summary>
    public static double PressureDrop(
        double time,
        double rate,
        double observationRadius,
        Fluid fluid,
        Well well,
        Reservoir reservoir)
    {
        ArgumentNullException.ThrowIfNull(fluid);
        ArgumentNullException.ThrowIfNull(well);
        ArgumentNullException.ThrowIfNull(reservoir);
        ValidateProperties(fluid, well, reservoir);
        ValidateObservationGeometry(observationRadius, well.Rw);
        TimeBounds.Hours.Validate(time, nameof(time));

        // Validation has already run, so a zero time or zero rate only shortcuts once the inputs
        // are known to be in range.
        if (time == 0 || rate == 0)
        {
            return 0;
        }

        var td = Dimensionless.Time(
            time,
            reservoir.K,
            reservoir.Porosity,
            fluid.Ul,
            reservoir.Ct,
            well.Rw);
        var rd = Dimensionless.Radius(observationRadius, well.Rw);
        var pd = InfiniteHomogeneousReservoir.Pd(td, rd);
        // Example: q = 100, B = 1.2 and μ = 2 give scale = 141.2 · 100 · 1.2 · 2 = 33888. With k =
        // 50 and h = 20, the drop is 33.888 · pD.
        var scale = 141.2 * rate * fluid.B * fluid.Ul;
        var dp = pd * scale / (reservoir.K * reservoir.H);

        // A negative q passes through with whatever sign the formula gives; only a positive rate
        // must yield a non-negative finite drop.
        return GuardDeltaP(dp, rate);
    }

    /// <summary>
    /// Sorted-time series for a constant-rate observation run.
    /// </summary>
    public static InterferenceResponseSeries Evaluate(
        double[] observationTimes,
        double rate,
        double observationRadius,
        Fluid fluid,
        Well well,
        Reservoir reservoir)
    {
        ArgumentNullException.ThrowIfNull(observationTimes);
        ArgumentNullException.ThrowIfNull(fluid);
        ArgumentNullException.ThrowIfNull(well);
        ArgumentNullException.ThrowIfNull(reservoir);
        // Times are checked before the properties, so an empty or unsorted array is reported
        // first.
        ValidateObservationTimes(observationTimes);
        ValidateProperties(fluid, well, reservoir);
        ValidateObservationGeometry(observationRadius, well.Rw);

        var points = new InterferenceResponsePoint[observationTimes.Length];
        for (var i = 0; i < observationTimes.Length; i++)
        {
            var t = observationTimes[i];
            var dp = PressureDrop(t, rate, observationRadius, fluid, well, reservoir);
            points[i] = new InterferenceResponsePoint(t, dp, rate);
        }

        return CreateSeries(observationRadius, well.Rw, points);
    }

    public static InterferenceResponseSeries Evaluate(
        double[] observationTimes,
        RatePeriod[] rateHistory,
        double observationRadius,
        Fluid fluid,
        Well well,
        Reservoir reservoir)
    {
        ArgumentNullException.ThrowIfNull(observationTimes);
        ArgumentNullException.ThrowIfNull(rateHistory);
        ArgumentNullException.ThrowIfNull(fluid);
        ArgumentNullException.ThrowIfNull(well);
        ArgumentNullException.ThrowIfNull(reservoir);
        ValidateObservationTimes(observationTimes);
        MultiRateTest.ValidateRateHistory(rateHistory);
        ValidateProperties(fluid, well, reservoir);
        ValidateObservationGeometry(observationRadius, well.Rw);

        var points = new InterferenceResponsePoint[observationTimes.Length];
        for (var i = 0; i < observationTimes.Length; i++)
        {
            var t = observationTimes[i];
            var dp = PressureDrop(t, rateHistory, observationRadius, fluid, well, reservoir);
            // Pressure uses the whole history up to t, while the stored rate is the single value
            // MultiRateTest.CurrentRate reports for t.
            var currentRate = MultiRateTest.CurrentRate(t, rateHistory);
            points[i] = new InterferenceResponsePoint(t, dp, currentRate);
        }

        return CreateSeries(observationRadius, well.Rw, points);
    }

    /// <summary>
    /// Multi-rate observation DeltaP at time t using change-point superposition.
    /// </summary>
    public static double PressureDrop(
        double time,
        RatePeriod[] rateHistory,
        double observationRadius,
        Fluid fluid,
        Well well,
        Reservoir reservoir)
    {
        ArgumentNullException.ThrowIfNull(fluid);
        ArgumentNullException.ThrowIfNull(well);
        ArgumentNullException.ThrowIfNull(reservoir);
        MultiRateTest.ValidateRateHistory(rateHistory);
        ValidateProperties(fluid, well, reservoir);
        ValidateObservationGeometry(observationRadius, well.Rw);
        TimeBounds.Hours.Validate(time, nameof(time));

        if (time == 0)
        {
            return 0;
        }

        double dp = 0;
        var previousRate = 0d;

        // Each period contributes only its change from the previous rate. Example: with periods (0
        // h, 100) and (10 h, 150) at t = 24 h, the result sums the drop for 100 STB/d over 24 h
        // and the drop for 50 STB/d over 14 h.
        for (var i = 0; i < rateHistory.Length; i++)
        {
            var startTime = rateHistory[i].StartTimeHours;
            // The loop stops at the first period that starts at or after t, so that period and
            // every later one are not visited. A period starting exactly at t adds nothing.
            if (startTime >= time)
            {
                break;
            }

            var rateHere = rateHistory[i].RateStbPerDay;
            var incremental = rateHere - previousRate;
            var contributionTime = time - startTime;

            // A rate cut makes incremental negative, and the single-rate call accepts the
            // resulting negative contribution, so the cut lowers the summed drop.
            if (incremental != 0 && contributionTime > 0)
            {
                dp += PressureDrop(
                    contributionTime,
                    incremental,
                    observationRadius,
                    fluid,
                    well,
                    reservoir);
            }

            // Updated even when nothing was added, so the next change is measured from this
            // period's rate.
            previousRate = rateHere;
        }

        return dp;
    }

    public static void ValidateObservationGeometry(double observationRadius, double wellboreRadius)
    {
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(
            wellboreRadius,
            nameof(wellboreRadius));
        ReservoirLengthBounds.Distance.Validate(
            observationRadius,
            nameof(observationRadius));
        // Written as a negated > so that a NaN radius also fails. Example: rw = 0.3 ft with r =
        // 0.3 ft throws, because r must strictly exceed rw.
        if (!(observationRadius > wellboreRadius))
        {
            throw new ArgumentException(
                "Observation radius must be greater than the active-well bore radius (r > rw).",
                nameof(observationRadius));
        }
    }

    private static InterferenceResponseSeries CreateSeries(
        double observationRadius,
        double wellboreRadius,
        InterferenceResponsePoint[] points)
    {
        // Both Evaluate overloads reach this only after the r > rw check on a validated rw. For
        // example, 500 / 0.25 gives rD = 2000.
        return new InterferenceResponseSeries(
            observationRadius,
            wellboreRadius,
            observationRadius / wellboreRadius,
            DefaultTimeUnit,
            DefaultPressureUnit,
            DefaultRateUnit,
            points);
    }

    private static void ValidateObservationTimes(double[] observationTimes)
    {
        if (observationTimes.Length == 0)
        {
            throw new ArgumentException("Observation series is empty.", nameof(observationTimes));
        }

        for (var i = 0; i < observationTimes.Length; i++)
        {
            TimeBounds.Hours.Validate(observationTimes[i], nameof(observationTimes) + "[i]");
            // Equal neighbouring times pass; only a decrease throws.
            if (i > 0 && observationTimes[i] < observationTimes[i - 1])
            {
                throw new ArgumentException(
                    "Observation times must be sorted in ascending order.",
                    nameof(observationTimes));
            }
        }
    }

    private static void ValidateProperties(Fluid fluid, Well well, Reservoir reservoir)
    {
        // K and H form the k h denominator, and Ct, porosity and viscosity feed tD, so each is
        // bounded before any formula runs.
        PermeabilityBounds.Positive.Validate(reservoir.K, nameof(reservoir.K));
        PorosityBounds.Positive.Validate(reservoir.Porosity, nameof(reservoir.Porosity));
        ReservoirLengthBounds.FormationThicknessPositive.Validate(
            reservoir.H,
            nameof(reservoir.H));
        CompressibilityBounds.Any.Validate(reservoir.Ct, nameof(reservoir.Ct));
        PtaFluidBounds.Viscosity.Validate(fluid.Ul, nameof(fluid.Ul));
        FvfBounds.Oil.Validate(fluid.B, nameof(fluid.B));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(well.Rw, nameof(well.Rw));
    }

    private static double GuardDeltaP(double dp, double q)
    {
        // The sign check applies only when q > 0; for a negative or zero q, only a non-finite
        // value throws.
        if (!double.IsFinite(dp) || (q > 0 && dp < 0))
        {
            throw new ArgumentOutOfRangeException(nameof(q), dp,
                "Pressure drop on a positive rate must be a non-negative finite value.");
        }

        return dp;
    }
}
