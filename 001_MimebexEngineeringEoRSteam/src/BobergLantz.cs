using System;
using Mimebex.Engineering.Core.Exceptions;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Steam;

/// <summary>
/// Boberg and Lantz (1966) constant-rate cyclic steam productivity and prediction model, parts 1
/// and 2 of BP&amp;L Chapter 5 "Cyclic Steam" (TD758.B63 1981). The cycle is an injection period
/// in which water is flashed at surface to CWE rate, a soak, and a produce period; the produce
/// half reuses the Marx and Langenheim transient (<see cref="MarxLangenheim"/>) with thickness
/// measured vertically above the well and thermal diffusivity
/// <c>alpha = k / (rho * cu)</c> interchangeable per BP&amp;L footnote (d).
/// </summary>
public static class BobergLantz
{
    /// <summary>
    /// The unit-solution slope C in <c>u = 1 / (1 + 5*tDr)</c> ("A straight-line relationship
    /// with a slope of 5.0 exists between the reciprocal of Vo and tD..."). An implementation
    /// constant of the equation form, not a calibration.
    /// </summary>
    public const double UnitSolutionSlope = 5.0;

    // --- Eq. (5-6.8) scanned "u = 1/(1+5tDr)"; the reciprocal-linear unit solution.
    public static double UnitSolution(double dimensionlessTime)
    {
        SteamBounds.DimensionlessTime.Validate(dimensionlessTime, nameof(dimensionlessTime));

        // Zero soak means no heat has left, so u is 1. This also keeps a negative time that passes
        // the bound from giving u above 1, or a pole at tD = -0.2.
        if (dimensionlessTime <= 0)
        {
            return 1.0;
        }

        // For tD ≥ 0, u stays in (0, 1] and falls toward zero as tD grows. tD = 0.2 gives 1/(1 +
        // 1) = 0.5, and tD = 1 gives 1/6 ≈ 0.167.
        double u = 1.0 / (1.0 + UnitSolutionSlope * dimensionlessTime);
        SteamBounds.ThermalEfficiency.Validate(u, nameof(u));
        return u;
    }

    // --- §5-6.2 (aggregate report): alpha = k/(rho*cu)
    public static double ThermalDiffusivity(
        double overburdenConductivityBtuPerFtDayF,
        double reservoirHeatCapacityBtuPerFt3F)
    {
        SteamBounds.OverburdenConductivity.Validate(overburdenConductivityBtuPerFtDayF, nameof(overburdenConductivityBtuPerFtDayF));
        SteamBounds.ReservoirHeatCapacity.Validate(reservoirHeatCapacityBtuPerFt3F, nameof(reservoirHeatCapacityBtuPerFt3F));

        // Units reduce to ft²/day. k = 24 Btu/(ft·day·°F) over ρc = 35 Btu/(ft³·°F) gives about
        // 0.686 ft²/day.
        double alpha = overburdenConductivityBtuPerFtDayF / reservoirHeatCapacityBtuPerFt3F;
        SteamBounds.ThermalDiffusivity.Validate(alpha, nameof(alpha));
        return alpha;
    }

    // --- §5-6.2 (aggregate report): rh = sqrt(A/pi) with A the Marx–Langenheim heated area
    // after the injection days.
    public static Length HeatedRadius(
        double heatInjectionBtuPerDay,
        double overburdenConductivityBtuPerFtDayF,
        double reservoirHeatCapacityBtuPerFt3F,
        Length thickness,
        double temperatureDifferenceF,
        double injectionDays)
    {
        Area area = MarxLangenheim.HeatedArea(
            heatInjectionBtuPerDay,
            overburdenConductivityBtuPerFtDayF,
            reservoirHeatCapacityBtuPerFt3F,
            thickness,
            temperatureDifferenceF,
            injectionDays);

        // Treats the heated area as a circle centred on the well, so 31 416 ft² gives rh = 100 ft.
        double rh = Math.Sqrt(area.Ft2 / Math.PI);
        SteamBounds.HeatedRadiusFt.Validate(rh, nameof(rh));
        return Length.FromFeet(rh);
    }

    // --- Eq. (5-6.3) scanned "tDr = alpha*tD./rh^2"
    public static double RadialDimensionlessTime(double soakDays, double thermalDiffusivity, Length heatedRadius)
    {
        SteamBounds.SoakOrProductionDays.Validate(soakDays, nameof(soakDays));
        SteamBounds.ThermalDiffusivity.Validate(thermalDiffusivity, nameof(thermalDiffusivity));
        SteamBounds.HeatedRadiusFt.Validate(heatedRadius.Feet, "heatedRadius.Feet");

        // Zero soak returns tDr = 0 before the division, so UnitSolution reports no radial heat
        // loss.
        if (soakDays <= 0)
        {
            return 0.0;
        }

        // alpha = 0.686 ft²/day, 10 soak days and rh = 50 ft give 6.86 / 2500 ≈ 0.0027.
        double tDr = thermalDiffusivity * soakDays / (heatedRadius.Feet * heatedRadius.Feet);
        SteamBounds.DimensionlessTime.Validate(tDr, nameof(tDr));
        return tDr;
    }

    // --- Eq. (5-6.4): heat remaining is the product of the radial and vertical unit solutions.
    public static double HeatRemainingFraction(double radialDimensionlessTime, double verticalDimensionlessTime)
    {
        double radialFactor = UnitSolution(radialDimensionlessTime);
        double verticalFactor = UnitSolution(verticalDimensionlessTime);
        // Both factors lie in (0, 1], so the product does too. For example, 0.5 × 0.8 = 0.4 of the
        // injected heat remains.
        double remaining = radialFactor * verticalFactor;
        SteamBounds.ThermalEfficiency.Validate(remaining, nameof(remaining));
        return remaining;
    }

    // --- Below Equation (5-6.5) scanned "tavg = tR + dT*u"
    public static Temperature AverageTemperature(
        Temperature reservoirTemperature,
        double temperatureDifferenceF,
        double heatRemainingFraction)
    {
        TemperatureBounds.Any.Validate(reservoirTemperature, nameof(reservoirTemperature));
        SteamBounds.TemperatureDifferenceF.Validate(temperatureDifferenceF, nameof(temperatureDifferenceF));
        SteamBounds.ThermalEfficiency.Validate(heatRemainingFraction, nameof(heatRemainingFraction));

        // Only the excess over reservoir temperature decays. tR = 100 °F, ΔT = 400 °F and u = 0.4
        // give 260 °F.
        Temperature tAvg = Temperature.FromDegF(reservoirTemperature.DegF + temperatureDifferenceF * heatRemainingFraction);
        TemperatureBounds.Any.Validate(tAvg, nameof(tAvg));
        return tAvg;
    }

    // --- Eq. (5-6.5): Jh/Jc = ln(re/rw) / ((muh/muc)*ln(rh/rw) + ln(re/rh))
    public static double ProductivityRatio(
        Viscosity oilHot,
        Viscosity oilCold,
        Length heatedRadius,
        Length wellRadius,
        Length drainageRadius)
    {
        ViscosityBounds.Oil.Validate(oilHot, nameof(oilHot));
        ViscosityBounds.Oil.Validate(oilCold, nameof(oilCold));
        SteamBounds.HeatedRadiusFt.Validate(heatedRadius.Feet, "heatedRadius.Feet");
        SteamBounds.WellRadiusFt.Validate(wellRadius.Feet, "wellRadius.Feet");
        SteamBounds.DrainageRadiusFt.Validate(drainageRadius.Feet, "drainageRadius.Feet");

        // Both radius guards run before any logarithm, so ln(re/rw) and ln(rh/rw) below are
        // positive.
        if (drainageRadius.Feet <= wellRadius.Feet)
        {
            throw new ArgumentOutOfRangeException(
                nameof(drainageRadius),
                drainageRadius.Feet,
                "Drainage radius must exceed the well radius, [ft].");
        }

        if (heatedRadius.Feet <= wellRadius.Feet)
        {
            throw new ArgumentOutOfRangeException(
                nameof(heatedRadius),
                heatedRadius.Feet,
                "Heated radius must exceed the well radius, [ft].");
        }

        double lnReW = Math.Log(drainageRadius.Feet / wellRadius.Feet);
        double ratio;

        // At rh = re the general formula reduces to μc/μh. This branch returns that limit and
        // keeps rh beyond re from adding a negative ln(re/rh) term.
        if (heatedRadius.Feet >= drainageRadius.Feet)
        {
            // Heated zone reaches the drainage radius: the full viscosity ratio applies.
            ratio = oilCold.CP / oilHot.CP;
        }
        else
        {
            // Example: μh = 10 cP, μc = 1000 cP, rw = 0.25 ft, rh = 25 ft, re = 250 ft. The
            // denominator is 0.01 × 4.605 + 2.303 = 2.349, and the ratio is 6.908 / 2.349 ≈ 2.94.
            double viscosityFactor = oilHot.CP / oilCold.CP;
            double heatedPortion = viscosityFactor * Math.Log(heatedRadius.Feet / wellRadius.Feet)
                                   + Math.Log(drainageRadius.Feet / heatedRadius.Feet);

            // Keeps the division below from producing an infinite or sign-reversed ratio.
            if (heatedPortion <= 0)
            {
                throw new PhysicsConstraintException("Boberg–Lantz productivity denominator is not positive.");
            }

            ratio = lnReW / heatedPortion;
        }

        SteamBounds.ProductivityRatio.Validate(ratio, nameof(ratio));
        return ratio;
    }

    /// <summary>
    /// Eq. (5-6.6): stimulated oil = At/Ac * rate.oc * dt, STB.
    /// </summary>
    public static double StimulatedOilStb(double productivityRatio, double coldOilRateStbPerDay, double productionDays)
    {
        SteamBounds.ProductivityRatio.Validate(productivityRatio, nameof(productivityRatio));
        SteamBounds.ColdOilRateStbPerDay.Validate(coldOilRateStbPerDay, nameof(coldOilRateStbPerDay));
        SteamBounds.SoakOrProductionDays.Validate(productionDays, nameof(productionDays));
        // A ratio of 2.94, a cold rate of 20 STB/day and 90 days give about 5 292 STB.
        return productivityRatio * coldOilRateStbPerDay * productionDays;
    }

    /// <summary>Eq. (5-7.1): incremental oil = At/Ac * rate.oc * dt − rate.oc * dt, STB.</summary>
    public static double IncrementalOilStb(double productivityRatio, double coldOilRateStbPerDay, double productionDays)
    {
        double stimulated = StimulatedOilStb(productivityRatio, coldOilRateStbPerDay, productionDays);
        // Equals (ratio − 1) × cold rate × days, about 3 492 STB for the example above. No floor
        // is applied, so a ratio below 1 gives a negative result.
        return stimulated - coldOilRateStbPerDay * productionDays;
    }

    /// <summary>
    /// Aggregate end-to-end report for one constant-rate cycle: heated geometry, heat remaining,
    /// average steam temperature, relative productivity, and cycle oil via the cold rate.
    /// Throws on an out-of-envelope step with the offending name.
    /// </summary>
    public static CyclicSteamReport Evaluate(
        double heatInjectionBtuPerDay,
        double overburdenConductivityBtuPerFtDayF,
        double reservoirHeatCapacityBtuPerFt3F,
        Length thickness,
        double temperatureDifferenceF,
        double injectionDays,
        double soakDays,
        Temperature reservoirTemperature,
        Viscosity oilHot,
        Viscosity oilCold,
        Length wellRadius,
        Length drainageRadius,
        double coldOilRateStbPerDay,
        double productionDays)
    {
        // The heated radius comes first because both tDr and the productivity ratio depend on it.
        Length rh = HeatedRadius(
            heatInjectionBtuPerDay,
            overburdenConductivityBtuPerFtDayF,
            reservoirHeatCapacityBtuPerFt3F,
            thickness,
            temperatureDifferenceF,
            injectionDays);

        double alpha = ThermalDiffusivity(
            overburdenConductivityBtuPerFtDayF,
            reservoirHeatCapacityBtuPerFt3F);

        double tDr = RadialDimensionlessTime(soakDays, alpha, rh);
        // Zero soak skips the Marx–Langenheim call and sets tDv to 0. This matches the radial
        // short-circuit, so both unit solutions are 1.
        double tDv = soakDays <= 0 ? 0.0 : MarxLangenheim.DimensionlessTime(
            soakDays,
            overburdenConductivityBtuPerFtDayF,
            reservoirHeatCapacityBtuPerFt3F,
            thickness);

        // Computed separately for the report. HeatRemainingFraction recomputes them from the same
        // times, so remaining equals ur × uv.
        double ur = UnitSolution(tDr);
        double uv = UnitSolution(tDv);
        double remaining = HeatRemainingFraction(tDr, tDv);
        Temperature tAvg = AverageTemperature(reservoirTemperature, temperatureDifferenceF, remaining);

        // Uses the caller's hot-oil viscosity; the tAvg computed above is reported but does not
        // feed into it.
        double ratio = ProductivityRatio(oilHot, oilCold, rh, wellRadius, drainageRadius);
        double stimulated = StimulatedOilStb(ratio, coldOilRateStbPerDay, productionDays);
        double incremental = IncrementalOilStb(ratio, coldOilRateStbPerDay, productionDays);

        return new CyclicSteamReport(rh, tDr, tDv, ur, uv, remaining, tAvg, ratio, stimulated, incremental);
    }
}

/// <summary>Full result of one constant-rate Boberg–Lantz cycle evaluation.</summary>
public sealed class CyclicSteamReport
{
    /// <summary>
    /// Immutable holder; values are stored exactly as Evaluate computed them, with no further
    /// checks.
    /// </summary>
    public CyclicSteamReport(
        Length heatedRadius,
        double radialDimensionlessTime,
        double verticalDimensionlessTime,
        double radialUnitSolution,
        double verticalUnitSolution,
        double heatRemainingFraction,
        Temperature averageTemperature,
        double productivityRatio,
        double stimulatedOilStb,
        double incrementalOilStb)
    {
        HeatedRadius = heatedRadius;
        RadialDimensionlessTime = radialDimensionlessTime;
        VerticalDimensionlessTime = verticalDimensionlessTime;
        RadialUnitSolution = radialUnitSolution;
        VerticalUnitSolution = verticalUnitSolution;
        HeatRemainingFraction = heatRemainingFraction;
        AverageTemperature = averageTemperature;
        ProductivityRatio = productivityRatio;
        StimulatedOilStb = stimulatedOilStb;
        IncrementalOilStb = incrementalOilStb;
    }

    public Length HeatedRadius { get; }

    public double RadialDimensionlessTime { get; }

    public double VerticalDimensionlessTime { get; }

    public double RadialUnitSolution { get; }

    public double VerticalUnitSolution { get; }

    public double HeatRemainingFraction { get; }

    public Temperature AverageTemperature { get; }

    public double ProductivityRatio { get; }

    /// <summary>Eq. (5-6.6) stimulated oil, STB.</summary>
    public double StimulatedOilStb { get; }

    /// <summary>Eq. (5-7.1) incremental oil, STB.</summary>
    public double IncrementalOilStb { get; }
}
