using System;
using System.Collections.Generic;
using System.Globalization;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// A single criterion row emitted alongside the overall <see cref="PolymerScreen"/>
/// verdict.
/// </summary>
public sealed class ScreenCriterion
{
    public ScreenCriterion(string name, ScreenVerdict verdict, string observed, string guide)
    {
        Name = name;
        Verdict = verdict;
        Observed = observed;
        Guide = guide;
    }

    /// <summary>Criterion label (e.g. "Oil viscosity").</summary>
    public string Name { get; }

    public ScreenVerdict Verdict { get; }

    /// <summary>The value this row assessed, as a display string.</summary>
    public string Observed { get; }

    /// <summary>The limit this row assessed against, as a display string.</summary>
    public string Guide { get; }
}

/// <summary>
/// Overall polymer screen verdict plus every assessed criterion row.
/// </summary>
public sealed class PolymerScreen
{
    public PolymerScreen(ScreenVerdict overall, IReadOnlyList<ScreenCriterion> criteria)
    {
        Overall = overall;
        Criteria = criteria;
    }

    public ScreenVerdict Overall { get; }

    /// <summary>All assessed rows.</summary>
    public IReadOnlyList<ScreenCriterion> Criteria { get; }
}

/// <summary>
/// Static helpers for oilfield polymer-flood screening, expressing the numeric criteria
/// as Core <see cref="Viscosity"/>/<see cref="Length"/>/<see cref="Temperature"/> value types.
/// Source: Taber et al. 1997, "EOR Screening Criteria Revisited — Part One", SPE Reservoir
/// Engineering 12(3):189-198, SPE-35385-PA (Table 3): API &gt; 15, oil viscosity &lt; 150 cP
/// (mean 10 cP), oil saturation &gt; 50% (mean 80%), average permeability &gt; 10 md
/// (mean 800 md), depth shallower than 9,000 ft, temperature not above 200 °F (mean 140 °F),
/// formation sandstone preferred (carbonate footnote b).
/// </summary>
public static class Screening
{
    /// <summary>API gravity screening floor (Taber 1997 Table 3: API &gt; 15).</summary>
    public const double MinApi = 15.0;

    /// <summary>Maximum oil viscosity screening ceiling, cP (Taber 1997 Table 3: &lt; 150 cP).</summary>
    public const double MaxOilViscosityCp = 150.0;

    /// <summary>Mean oil viscosity, cP (10 cP).</summary>
    public const double MeanOilViscosityCp = 10.0;

    /// <summary>Minimum oil saturation screening floor, fraction (&gt; 50% PV, Taber 1997 Table 3).</summary>
    public const double MinOilSaturation = 0.50;

    /// <summary>Mean oil saturation (80% PV).</summary>
    public const double MeanOilSaturation = 0.80;

    /// <summary>Minimum average permeability screening floor, mD (Taber 1997 Table 3: &gt; 10 md).</summary>
    public const double MinPermeabilityMd = 10.0;

    /// <summary>Mean average permeability (800 mD).</summary>
    public const double MeanPermeabilityMd = 800.0;

    /// <summary>Caution boundary, mD (100 mD) — the 10 mD–100 mD stratum flags as CAUTION; 100 mD is PASS.</summary>
    public const double HighMolecularWeightCautionMd = 100.0;

    /// <summary>Maximum screening depth, ft from surface (Taber 1997 Table 3: &lt; 9,000 ft = &lt; 2,743 m).</summary>
    public const double MaxDepthFt = 9000.0;

    /// <summary>Maximum screening reservoir temperature, °F (Taber 1997 Table 3: not above 200 °F).</summary>
    public const double MaxTemperatureF = 200.0;

    /// <summary>Mean reservoir temperature (140 °F).</summary>
    public const double MeanTemperatureF = 140.0;

    /// <summary>HPAM caution threshold on reservoir temperature, °F (above 175 °F) — not a Taber 1997 Table 3 hard limit.</summary>
    public const double HpamStabilityCautionF = 175.0;

    /// <summary>HPAM caution threshold on brine salinity, percent by weight (5%) — not a Taber 1997 Table 3 hard limit.</summary>
    public const double HpamSalinityCautionPercent = 5.0;

    /// <summary>
    /// Screens a reservoir/process combination for oilfield polymer EOR against the
    /// Taber et al. 1997 Table 3 criteria, in Core measure types. The salinity criterion
    /// is added only when a brine salinity is supplied. Sandstone is PASS, carbonate
    /// CAUTION, anything else FAIL. Permeability 100 mD is PASS; 10–100 mD flags
    /// CAUTION; below 10 mD FAIL. The overall verdict is the worst row verdict.
    /// </summary>
    public static PolymerScreen ByTaber1997(
        double apiGravity,
        Viscosity oilViscosity,
        double oilSaturation,
        ReservoirLithology lithology,
        double permeabilityMilliDarcy,
        Length depth,
        Temperature temperature,
        Salinity? brineSalinity = null)
    {
        // All inputs are validated before any row is built, so an out-of-range value throws
        // instead of producing a Fail row.
        GravityBounds.Api.Validate(apiGravity, nameof(apiGravity));
        ViscosityBounds.Oil.Validate(oilViscosity, nameof(oilViscosity));
        SaturationBounds.Oil.Validate(oilSaturation, nameof(oilSaturation));
        PermeabilityBounds.Any.Validate(permeabilityMilliDarcy, nameof(permeabilityMilliDarcy));
        PolymerBounds.ReservoirDepth.Validate(depth.Feet, nameof(depth) + ".Feet");
        TemperatureBounds.Reservoir.Validate(temperature, nameof(temperature));
        if (brineSalinity is not null)
        {
            SalinityBounds.Any.Validate(brineSalinity, nameof(brineSalinity));
        }

        // The row order is fixed, and it is the order callers see in Criteria.
        var rows = new List<ScreenCriterion>
        {
            ApiRow(apiGravity),
            ViscosityRow(oilViscosity),
            SaturationRow(oilSaturation),
            LithologyRow(lithology),
            PermeabilityRow(permeabilityMilliDarcy),
            DepthRow(depth),
            TemperatureRow(temperature)
        };

        // Salinity is appended last, and only when supplied, so Criteria holds seven or eight
        // rows.
        if (brineSalinity is not null)
        {
            rows.Add(SalinityRow(brineSalinity));
        }

        return new PolymerScreen(Worst(rows), rows);
    }

    private static ScreenCriterion ApiRow(double api)
    {
        // The comparison is inclusive, so exactly 15 °API is Pass.
        return new ScreenCriterion(
            "Oil gravity",
            api >= MinApi ? ScreenVerdict.Pass : ScreenVerdict.Fail,
            FormattableString.Invariant($"{api:F1} °API"),
            FormattableString.Invariant($"> {MinApi:F0} °API (Table 3)"));
    }

    private static ScreenCriterion ViscosityRow(Viscosity oil)
    {
        // Exactly 150 cP is Pass, and anything below 10 cP is Caution. The pass band is therefore
        // 10–150 cP inclusive.
        var verdict = oil.CP > MaxOilViscosityCp
            ? ScreenVerdict.Fail
            : oil.CP < 10.0
                ? ScreenVerdict.Caution
                : ScreenVerdict.Pass;
        return new ScreenCriterion(
            "Oil viscosity",
            verdict,
            FormattableString.Invariant($"{oil.CP:G4} cP"),
            FormattableString.Invariant($"< {MaxOilViscosityCp:F0} cP (mean {MeanOilViscosityCp:F0} cP)"));
    }

    private static ScreenCriterion SaturationRow(double so)
    {
        // Below 0.50 is Fail, 0.50 up to but not including 0.70 is Caution, and 0.70 and above is
        // Pass. Example: 0.65 is Caution.
        var verdict = so < MinOilSaturation
            ? ScreenVerdict.Fail
            : so < 0.70
                ? ScreenVerdict.Caution
                : ScreenVerdict.Pass;
        return new ScreenCriterion(
            "Oil saturation",
            verdict,
            $"{Pct(so)} PV",
            FormattableString.Invariant($"> {Pct(MinOilSaturation)} PV (mean {Pct(MeanOilSaturation)})"));
    }

    private static ScreenCriterion LithologyRow(ReservoirLithology lithology)
    {
        // Any other value, including an undefined enum cast, falls to Fail.
        var verdict = lithology switch
        {
            ReservoirLithology.Sandstone => ScreenVerdict.Pass,
            ReservoirLithology.Carbonate => ScreenVerdict.Caution,
            _ => ScreenVerdict.Fail
        };
        return new ScreenCriterion(
            "Formation type",
            verdict,
            lithology.ToString(),
            "Sandstone preferred (carbonate: caution; footnote b)");
    }

    private static ScreenCriterion PermeabilityRow(double kMd)
    {
        // Example: 9.9 mD is Fail, 10 mD and 99.9 mD are Caution, and 100 mD is Pass.
        var verdict = kMd < MinPermeabilityMd
            ? ScreenVerdict.Fail
            : kMd < HighMolecularWeightCautionMd
                ? ScreenVerdict.Caution
                : ScreenVerdict.Pass;
        return new ScreenCriterion(
            "Average permeability",
            verdict,
            FormattableString.Invariant($"{kMd:G4} md"),
            FormattableString.Invariant($"> {MinPermeabilityMd:F0} md (mean {MeanPermeabilityMd:F0} md)"));
    }

    private static ScreenCriterion DepthRow(Length depth)
    {
        // Exactly 9,000 ft is Pass.
        var verdict = depth.Feet > MaxDepthFt ? ScreenVerdict.Fail : ScreenVerdict.Pass;
        return new ScreenCriterion(
            "Depth",
            verdict,
            FormattableString.Invariant($"{depth.Feet:F0} ft"),
            FormattableString.Invariant($"< {MaxDepthFt:F0} ft"));
    }

    private static ScreenCriterion TemperatureRow(Temperature temperature)
    {
        var degF = temperature.DegF;
        // Above 200 °F is Fail, above 175 °F up to and including 200 °F is Caution, and 175 °F or
        // below is Pass.
        var verdict = degF > MaxTemperatureF
            ? ScreenVerdict.Fail
            : degF > HpamStabilityCautionF
                ? ScreenVerdict.Caution
                : ScreenVerdict.Pass;
        return new ScreenCriterion(
            "Temperature",
            verdict,
            FormattableString.Invariant($"{degF:F0} °F"),
            FormattableString.Invariant($"not above {MaxTemperatureF:F0} °F (mean {MeanTemperatureF:F0} °F; HPAM caution {HpamStabilityCautionF:F0} °F)"));
    }

    private static ScreenCriterion SalinityRow(Salinity salinity)
    {
        // This row can only caution, never fail. Exactly 5% is Pass.
        var verdict = salinity.Percent > HpamSalinityCautionPercent ? ScreenVerdict.Caution : ScreenVerdict.Pass;
        return new ScreenCriterion(
            "Brine salinity",
            verdict,
            FormattableString.Invariant($"{salinity.Percent:F1} wt%"),
            FormattableString.Invariant($"HPAM caution above {HpamSalinityCautionPercent:F0} wt% (not a Table 3 hard limit)"));
    }

    /// <summary>
    /// Invariant culture keeps the text culture-independent. Example: 0.5 gives "50%". Values round
    /// to whole percent, so 0.697 shows as "70%" while its saturation row is still Caution.
    /// </summary>
    private static string Pct(double fraction) => (fraction * 100.0).ToString("F0", CultureInfo.InvariantCulture) + "%";

    private static ScreenVerdict Worst(IReadOnlyList<ScreenCriterion> rows)
    {
        // The first Fail ends the scan; otherwise any Caution outranks Pass. An empty list yields
        // Pass.
        var worst = ScreenVerdict.Pass;
        foreach (var r in rows)
        {
            if (r.Verdict == ScreenVerdict.Fail) return ScreenVerdict.Fail;
            if (r.Verdict == ScreenVerdict.Caution) worst = ScreenVerdict.Caution;
        }
        return worst;
    }
}
