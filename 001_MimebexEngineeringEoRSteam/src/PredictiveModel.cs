/*
 * Estimates steam-flood recovery for one time step and screens a reservoir against eight
 * steam-flood criteria. BySfpm checks every input, gets dimensionless time, critical time,
 * cumulative thermal efficiency, the unit solution and the heated area from the MarxLangenheim,
 * MandlVolek and MyhillStegemeier helpers, then scales that area by efficiency over unit solution.
 * The scaled area feeds ArealSweep, and recovery is the capped product of displacement efficiency,
 * areal sweep and the caller's vertical sweep, applied to an OOIP volume in STB.
 * Screening.ByTaber1997 builds one row per criterion in a fixed order, and Worst reduces them to
 * one verdict. All members are static and the results are immutable holders, so no state is shared
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Steam;

/// <summary>
/// SPE 1555 Myhill–Stegemeier predictive model: steam-flood oil recovery from the
/// steam-front heat budget, the areal sweep from the heated front area, a caller-supplied
/// vertical sweep, and the steam-flood screening envelope.
/// </summary>
public static class PredictiveModel
{
    /// <summary>Exact acre-to-ft² conversion: 43 560 ft²/acre — a conversion, not a calibration.</summary>
    public const double Ft2PerAcre = 43560.0;

    // The steam-zone areal sweep = heated area / pattern area, capped at 1.
    public static double ArealSweep(double heatedAreaFt2, double patternAreaFt2)
    {
        // A zero heated area passes this check and returns 0 below, so only negative, NaN or
        // infinite areas throw here.
        if (double.IsNaN(heatedAreaFt2) || double.IsInfinity(heatedAreaFt2) || heatedAreaFt2 < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(heatedAreaFt2), heatedAreaFt2, "Heated area must be a finite non-negative value, [ft2].");
        }

        // The pattern area goes through its range check before it becomes the divisor on the ratio
        // below.
        SteamBounds.PatternAreaFt2.Validate(patternAreaFt2, nameof(patternAreaFt2));

        if (heatedAreaFt2 <= 0)
        {
            return 0.0;
        }

        // A heated area of 30,000 ft² in a 43,560 ft² pattern gives 0.689, while 60,000 ft² gives
        // 1.377, which the cap cuts to 1. The result is then checked against the same bounds used
        // for the caller's vertical sweep.
        double ea = Math.Min(1.0, heatedAreaFt2 / patternAreaFt2);
        SteamBounds.VerticalSweep.Validate(ea, nameof(ea));
        return ea;
    }

    /// <summary>
    /// Screening-grade SFPM estimate (NOT Boberg–Lantz): heated area, areal sweep, displacement
    /// efficiency and recovery as a fraction of OOIP; vertical sweep is the caller's assumption.
    /// </summary>
    public static SfpmEstimate BySfpm(
        double heatInjectionBtuPerDay,
        double steamInjectionCweBblPerDay,
        double overburdenConductivityBtuPerFtDayF,
        double reservoirHeatCapacityBtuPerFt3F,
        Length thickness,
        double temperatureDifferenceF,
        double timeDays,
        double latentHeatFraction,
        double porosity,
        double initialOilSaturation,
        double oilSaturationChange,
        double oilFvfRbPerStb,
        Area patternArea,
        double verticalSweep)
    {
        // Every range check runs before any model call, so a bad input throws under its own
        // parameter name rather than failing deeper inside a helper.
        SteamBounds.HeatInjectionBtuPerDay.Validate(heatInjectionBtuPerDay, nameof(heatInjectionBtuPerDay));
        SteamBounds.SteamInjectionCweBblPerDay.Validate(steamInjectionCweBblPerDay, nameof(steamInjectionCweBblPerDay));
        SteamBounds.OverburdenConductivity.Validate(overburdenConductivityBtuPerFtDayF, nameof(overburdenConductivityBtuPerFtDayF));
        SteamBounds.ReservoirHeatCapacity.Validate(reservoirHeatCapacityBtuPerFt3F, nameof(reservoirHeatCapacityBtuPerFt3F));
        SteamBounds.TemperatureDifferenceF.Validate(temperatureDifferenceF, nameof(temperatureDifferenceF));
        SteamBounds.TimeDays.Validate(timeDays, nameof(timeDays));
        SteamBounds.LatentHeatFraction.Validate(latentHeatFraction, nameof(latentHeatFraction));
        PorosityBounds.Positive.Validate(porosity, nameof(porosity));
        SteamBounds.InitialOilSaturation.Validate(initialOilSaturation, nameof(initialOilSaturation));
        SteamBounds.OilSaturationChange.Validate(oilSaturationChange, nameof(oilSaturationChange));
        FvfBounds.Oil.Validate(oilFvfRbPerStb, nameof(oilFvfRbPerStb));
        SteamBounds.PatternAreaFt2.Validate(patternArea.Ft2, "patternArea.Ft2");
        SteamBounds.VerticalSweep.Validate(verticalSweep, nameof(verticalSweep));

        // Thickness has no bounds object among the checks above, so this explicit test keeps a
        // zero or negative thickness out of the dimensionless time and the OOIP volume.
        if (thickness.Feet <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(thickness), thickness.Feet, "Thickness must be positive, [ft].");
        }

        // This rule keeps displacement efficiency at or below 1; for example, Soi 0.6 with ΔSo
        // 0.45 gives 0.75.
        if (oilSaturationChange > initialOilSaturation)
        {
            throw new ArgumentOutOfRangeException(nameof(oilSaturationChange), oilSaturationChange, "Steam-zone ΔSo cannot exceed Soi, [fraction].");
        }

        double tD = MarxLangenheim.DimensionlessTime(
            timeDays,
            overburdenConductivityBtuPerFtDayF,
            reservoirHeatCapacityBtuPerFt3F,
            thickness);

        // Critical time depends only on the latent heat fraction, and it feeds both the thermal
        // efficiency and the PastCriticalTime flag in the result.
        double criticalTD = MandlVolek.DimensionlessCriticalTime(latentHeatFraction);
        double thermalEfficiency = MyhillStegemeier.CumulativeThermalEfficiency(tD, criticalTD, latentHeatFraction);
        double unitSolution = MarxLangenheim.CumulativeHeatRemainingFraction(tD);
        Area heatedArea = MarxLangenheim.HeatedArea(
            heatInjectionBtuPerDay,
            overburdenConductivityBtuPerFtDayF,
            reservoirHeatCapacityBtuPerFt3F,
            thickness,
            temperatureDifferenceF,
            timeDays);

        // The Marx–Langenheim area is rescaled by thermal efficiency over unit solution, and a
        // non-positive unit solution yields zero so nothing is divided by it. For example, 20,000
        // ft² × (0.5 / 0.625) gives 16,000 ft².
        double heatedAreaFt2 = unitSolution <= 0 ? 0.0 : heatedArea.Ft2 * (thermalEfficiency / unitSolution);
        // A negative product is pinned to zero because ArealSweep throws on a negative heated
        // area.
        if (heatedAreaFt2 < 0)
        {
            heatedAreaFt2 = 0.0;
        }

        double displacementEfficiency = oilSaturationChange / initialOilSaturation;
        double arealSweep = ArealSweep(heatedAreaFt2, patternArea.Ft2);
        double oilSteamRatio = MyhillStegemeier.OilSteamRatio(
            thermalEfficiency,
            heatInjectionBtuPerDay,
            steamInjectionCweBblPerDay,
            reservoirHeatCapacityBtuPerFt3F,
            temperatureDifferenceF,
            porosity,
            oilSaturationChange,
            oilFvfRbPerStb);

        // The three factors multiply into a fraction of OOIP, then get clamped to [0, 1]; for
        // example, 0.75 × 0.689 × 0.8 gives 0.413.
        double recovery = Math.Clamp(displacementEfficiency * arealSweep * verticalSweep, 0.0, 1.0);
        SteamBounds.VerticalSweep.Validate(recovery, nameof(recovery));

        // Pore oil in ft³ is converted to STB by dividing by 5.614583333 ft³ per barrel and by Bo.
        // For example, 43,560 ft² × 50 ft × 0.3 × 0.6 gives 392,040 ft³, which divided by
        // 5.614583333 × 1.05 gives about 66,500 STB.
        double ooipStb = patternArea.Ft2 * thickness.Feet * porosity * initialOilSaturation / (5.614583333 * oilFvfRbPerStb);
        // Cumulative CWE barrels assume the daily injection rate holds constant over the whole
        // time step.
        double steamInjected = steamInjectionCweBblPerDay * timeDays;
        double recoveryOoip = recovery;
        double oilRecovered = recovery * ooipStb;

        // PastCriticalTime is true only when tD strictly exceeds the critical time, so equality
        // reports false.
        return new SfpmEstimate(
            tD,
            latentHeatFraction,
            criticalTD,
            tD > criticalTD,
            thermalEfficiency,
            heatedAreaFt2,
            displacementEfficiency,
            arealSweep,
            verticalSweep,
            oilSteamRatio,
            steamInjected,
            recoveryOoip,
            oilRecovered);
    }
}

/// <summary>SFPM screening-model deliverables for one steam flood time step.</summary>
public sealed class SfpmEstimate
{
    /// <summary>
    /// The constructor stores each value as given with no checks, so every range rule lives in
    /// BySfpm.
    /// </summary>
    public SfpmEstimate(
        double dimensionlessTime,
        double latentHeatFraction,
        double dimensionlessCriticalTime,
        bool pastCriticalTime,
        double thermalEfficiency,
        double heatedAreaFt2,
        double displacementEfficiency,
        double arealSweep,
        double verticalSweep,
        double oilSteamRatio,
        double steamInjectedCweBbl,
        double recoveryOoip,
        double oilRecoveredStb)
    {
        DimensionlessTime = dimensionlessTime;
        LatentHeatFraction = latentHeatFraction;
        DimensionlessCriticalTime = dimensionlessCriticalTime;
        PastCriticalTime = pastCriticalTime;
        ThermalEfficiency = thermalEfficiency;
        HeatedAreaFt2 = heatedAreaFt2;
        DisplacementEfficiency = displacementEfficiency;
        ArealSweep = arealSweep;
        VerticalSweep = verticalSweep;
        OilSteamRatio = oilSteamRatio;
        SteamInjectedCweBbl = steamInjectedCweBbl;
        RecoveryOoip = recoveryOoip;
        OilRecoveredStb = oilRecoveredStb;
    }

    public double DimensionlessTime { get; }

    public double LatentHeatFraction { get; }

    public double DimensionlessCriticalTime { get; }

    public bool PastCriticalTime { get; }

    /// <summary>Cumulative thermal efficiency (dimensionless).</summary>
    public double ThermalEfficiency { get; }

    public double HeatedAreaFt2 { get; }

    public double DisplacementEfficiency { get; }

    public double ArealSweep { get; }

    public double VerticalSweep { get; }

    public double OilSteamRatio { get; }

    public double SteamInjectedCweBbl { get; }

    /// <summary>Recovery as fraction of OOIP (dimensionless).</summary>
    public double RecoveryOoip { get; }

    public double OilRecoveredStb { get; }
}

/// <summary>One screening row: criterion name, verdict, observed value and guide text.</summary>
public sealed class ScreenCriterion
{
    /// <summary>
    /// Observed and guide are stored as ready-formatted text, so callers display them rather than
    /// parse them.
    /// </summary>
    public ScreenCriterion(string name, ScreenVerdict verdict, string observed, string guide)
    {
        Name = name;
        Verdict = verdict;
        Observed = observed;
        Guide = guide;
    }

    public string Name { get; }

    public ScreenVerdict Verdict { get; }

    public string Observed { get; }

    public string Guide { get; }
}

/// <summary>The eight steam-flood screening criteria.</summary>
public static class Screening
{
    /// <summary>
    /// Only the Min and Max constants decide verdicts, while the Mean constants appear only in
    /// guide text.
    /// </summary>
    public const double MinApi = 8.0;

    public const double MeanApi = 13.5;

    public const double MaxOilViscosityCp = 200000.0;

    public const double MeanOilViscosityCp = 4700.0;

    public const double MinOilSaturation = 0.4;

    public const double MeanOilSaturation = 0.66;

    public const double MinThicknessFt = 20.0;

    /// <summary>Conditional on footnote (d): valid only if kh/μ clears <see cref="MinTransmissibilityMdFtPerCp"/>.</summary>
    public const double MinPermeabilityMd = 200.0;

    public const double MeanPermeabilityMd = 2540.0;

    public const double MaxDepthFt = 4500.0;

    public const double MeanDepthFt = 1500.0;

    public const double MinTransmissibilityMdFtPerCp = 50.0;

    /// <summary>
    /// Only gravity, viscosity, saturation and permeability are range-checked here, and lithology,
    /// thickness and depth go straight into their rows. The bounds are applied differently: API
    /// passes at exactly 8, permeability passes at exactly 200 md, thickness must exceed 20 ft, and
    /// depth must stay below 4,500 ft.
    /// </summary>
    public static SteamScreen ByTaber1997(
        double apiGravity,
        Viscosity oilViscosity,
        double oilSaturation,
        ReservoirLithology lithology,
        Length netThickness,
        double permeabilityMilliDarcy,
        Length depth)
    {
        GravityBounds.Api.Validate(apiGravity, nameof(apiGravity));
        ViscosityBounds.Oil.Validate(oilViscosity, nameof(oilViscosity));
        SaturationBounds.Oil.Validate(oilSaturation, nameof(oilSaturation));
        PermeabilityBounds.Any.Validate(permeabilityMilliDarcy, nameof(permeabilityMilliDarcy));

        // The list order here becomes the order of SteamScreen.Criteria.
        var criteria = new List<ScreenCriterion>
        {
            new ScreenCriterion(
                "Oil gravity",
                apiGravity >= MinApi ? ScreenVerdict.Pass : ScreenVerdict.Fail,
                string.Format(CultureInfo.InvariantCulture, "{0:F1} °API", apiGravity),
                string.Format(CultureInfo.InvariantCulture, "> {0:F0} °API (mean {1:F1})", MinApi, MeanApi)),
            ViscosityRow(oilViscosity),
            SaturationRow(oilSaturation),
            LithologyRow(lithology),
            new ScreenCriterion(
                "Net thickness",
                netThickness.Feet > MinThicknessFt ? ScreenVerdict.Pass : ScreenVerdict.Fail,
                string.Format(CultureInfo.InvariantCulture, "{0:F0} ft", netThickness.Feet),
                string.Format(CultureInfo.InvariantCulture, "> {0:F0} ft", MinThicknessFt)),
            PermeabilityRow(permeabilityMilliDarcy),
            TransmissibilityRow(permeabilityMilliDarcy, netThickness, oilViscosity),
            new ScreenCriterion(
                "Depth",
                depth.Feet < MaxDepthFt ? ScreenVerdict.Pass : ScreenVerdict.Fail,
                string.Format(CultureInfo.InvariantCulture, "{0:F0} ft", depth.Feet),
                string.Format(CultureInfo.InvariantCulture, "< {0:F0} ft (mean {1:F0} ft)", MaxDepthFt, MeanDepthFt))
        };

        return new SteamScreen(Worst(criteria), criteria);
    }

    private static ScreenCriterion ViscosityRow(Viscosity oil)
    {
        // Viscosity fails at 200,000 cP or above, and the observed value is shown to four
        // significant digits.
        ScreenVerdict verdict = oil.CP < MaxOilViscosityCp ? ScreenVerdict.Pass : ScreenVerdict.Fail;
        return new ScreenCriterion(
            "Oil viscosity",
            verdict,
            string.Format(CultureInfo.InvariantCulture, "{0:G4} cP", oil.CP),
            string.Format(CultureInfo.InvariantCulture, "< {0:N0} cP (mean {1:N0} cP)", MaxOilViscosityCp, MeanOilViscosityCp));
    }

    private static ScreenCriterion SaturationRow(double so)
    {
        // Saturation falls into three bands: 0.40 or less fails, 0.40 up to 0.55 gives caution,
        // and 0.55 or more passes; for example, 0.50 gives Caution.
        ScreenVerdict verdict = so <= MinOilSaturation ? ScreenVerdict.Fail : so < 0.55 ? ScreenVerdict.Caution : ScreenVerdict.Pass;
        return new ScreenCriterion(
            "Oil saturation",
            verdict,
            Pct(so) + " PV",
            string.Format(CultureInfo.InvariantCulture, "> {0} PV (mean {1})", Pct(MinOilSaturation), Pct(MeanOilSaturation)));
    }

    private static ScreenCriterion LithologyRow(ReservoirLithology lithology)
    {
        // Any lithology other than Sandstone or Carbonate, including any value added to the enum
        // later, falls to the discard arm and fails. The observed text is the enum member name.
        return new ScreenCriterion(
            "Formation type",
            lithology switch
            {
                ReservoirLithology.Sandstone => ScreenVerdict.Pass,
                ReservoirLithology.Carbonate => ScreenVerdict.Caution,
                _ => ScreenVerdict.Fail,
            },
            lithology.ToString(),
            "High-porosity sand/sandstone (carbonate: caution)");
    }

    private static ScreenCriterion PermeabilityRow(double kMd)
    {
        return new ScreenCriterion(
            "Average permeability",
            kMd < MinPermeabilityMd ? ScreenVerdict.Fail : ScreenVerdict.Pass,
            string.Format(CultureInfo.InvariantCulture, "{0:G4} md", kMd),
            string.Format(CultureInfo.InvariantCulture, "> {0:F0} md (mean {1:F0} md)", MinPermeabilityMd, MeanPermeabilityMd));
    }

    private static ScreenCriterion TransmissibilityRow(double kMd, Length h, Viscosity mu)
    {
        // For example, 200 md × 20 ft / 100 cP gives 40 md·ft/cP, which is below 50 and fails.
        double kh = kMd * h.Feet / mu.CP;
        ScreenVerdict verdict = kh < MinTransmissibilityMdFtPerCp ? ScreenVerdict.Fail : ScreenVerdict.Pass;
        return new ScreenCriterion(
            "Transmissibility kh/μ",
            verdict,
            string.Format(CultureInfo.InvariantCulture, "{0:G4} md·ft/cP", kh),
            string.Format(CultureInfo.InvariantCulture, "> {0:F0} md·ft/cP (footnote d)", MinTransmissibilityMdFtPerCp));
    }

    /// <summary>
    /// The fraction is rounded to a whole percent, so 0.66 becomes "66%" and 0.555 becomes "56%".
    /// </summary>
    private static string Pct(double fraction) => (fraction * 100.0).ToString("F0", CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// The first Fail returns at once, and otherwise any Caution wins over Pass. An empty list
    /// yields Pass.
    /// </summary>
    private static ScreenVerdict Worst(IReadOnlyList<ScreenCriterion> rows)
    {
        ScreenVerdict worst = ScreenVerdict.Pass;

        foreach (ScreenCriterion row in rows)
        {
            if (row.Verdict == ScreenVerdict.Fail)
            {
                return ScreenVerdict.Fail;
            }

            if (row.Verdict == ScreenVerdict.Caution)
            {
                worst = ScreenVerdict.Caution;
            }
        }

        return worst;
    }
}

/// <summary>Worst-of-rows screening verdict plus the per-criterion breakdown.</summary>
public sealed class SteamScreen
{
    public SteamScreen(ScreenVerdict overall, IReadOnlyList<ScreenCriterion> criteria)
    {
        // The list reference passed in is kept as is, with no copy made here.
        Overall = overall;
        Criteria = criteria;
    }

    public ScreenVerdict Overall { get; }

    public IReadOnlyList<ScreenCriterion> Criteria { get; }
}
