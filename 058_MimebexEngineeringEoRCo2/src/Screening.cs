/*
 * Screens a reservoir for CO2 EOR against fixed thresholds and returns one row per criterion plus
 * an overall verdict. The miscible screen builds rows through per-criterion helpers and adds the
 * C5–C12 row only when a value is given. The immiscible screen builds its four rows inline against
 * the immiscible constants. Both validate inputs first, then let Worst reduce the rows to the most
 * severe verdict, and all text uses invariant formatting so the table reads the same in any
 * culture.
 */
using System.Globalization;
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.EoR.Co2;

/// <summary>Three-state screen outcome.</summary>
public enum ScreenVerdict
{
    /// <summary>
    /// Worst ranks Fail over Caution over Pass by explicit tests, not by declaration order.
    /// </summary>
    Pass,
    Caution,
    Fail,
}

/// <summary>Reservoir rock type used by the formation-type criterion.</summary>
public enum ReservoirLithology
{
    Sandstone,
    Carbonate,
    /// <summary>
    /// Other fails the miscible formation-type row; the immiscible screen has no lithology row.
    /// </summary>
    Other,
}

/// <summary>Overall verdict plus one row per criterion for the chapter table.</summary>
public sealed class Co2Screen(ScreenVerdict overall, IReadOnlyList<ScreenCriterion> criteria)
{
    /// <summary>
    /// Most severe verdict across Criteria, as computed by Worst.
    /// </summary>
    public ScreenVerdict Overall { get; } = overall;

    /// <summary>
    /// Rows in the order the screen built them.
    /// </summary>
    public IReadOnlyList<ScreenCriterion> Criteria { get; } = criteria;
}

/// <summary>
/// One row of the Taber-style screen table (≈ paper Table 3): the criterion name,
/// the observed value, and the guideline it was compared against.
/// </summary>
public sealed class ScreenCriterion(string name, ScreenVerdict verdict, string observed, string guide)
{
    public string Name { get; } = name;

    public ScreenVerdict Verdict { get; } = verdict;

    /// <summary>
    /// Value already formatted with units, for example "35% PV".
    /// </summary>
    public string Observed { get; } = observed;

    /// <summary>
    /// Threshold text shown beside the value; it may quote means that play no part in the verdict.
    /// </summary>
    public string Guide { get; } = guide;
}

/// <summary>
/// CO2 EOR screening against deterministic Taber et al. (1997) criteria.
/// </summary>
public static class Screening
{
    /// <summary>
    /// An API gravity of exactly 22.0 passes.
    /// </summary>
    public const double MinApi = 22.0;

    /// <summary>
    /// The mean constants appear here only in guide text, never in a verdict.
    /// </summary>
    public const double MeanApi = 36.0;

    public const double MaxOilViscosityCp = 10.0;

    public const double MeanOilViscosityCp = 1.5;

    /// <summary>
    /// A saturation at or below 0.20 fails; the Caution band up to 0.40 is a literal in
    /// SaturationRow.
    /// </summary>
    public const double MinOilSaturation = 0.20;

    public const double MeanOilSaturation = 0.55;

    public const double MinDepthFt = 2500.0;

    public const double MinC5C12MolePercent = 10.0;

    /// <summary>
    /// Values from 10 up to 20 mol% give Caution, values below 10 fail, and 20 or more passes.
    /// </summary>
    public const double HighC5C12MolePercent = 20.0;

    /// <summary>
    /// Immiscible-row thresholds, read by ByTaber1997ImmiscibleGas.
    /// </summary>
    public const double ImmiscibleMinApi = 12.0;

    public const double ImmiscibleMaxOilViscosityCp = 600.0;

    public const double ImmiscibleMinOilSaturation = 0.35;

    public const double ImmiscibleMinDepthFt = 1800.0;

    /// <summary>
    /// Screen the Taber et al. (1997) Table 3 CO2/rich-gas miscible row:
    /// &gt;22 °API, &lt;10 cP, &gt;20% PV oil sat, sandstone or carbonate, >2500 ft,
    /// with C5–C12 &gt; 10 mol% as a separate criterion when known.
    /// </summary>
    public static Co2Screen ByTaber1997(
        double apiGravity,
        Viscosity oilViscosity,
        double oilSaturation,
        ReservoirLithology lithology,
        Length depth,
        double? c5C12MolePercent = null)
    {
        Core.Validation.GravityBounds.Api.Validate(apiGravity);
        Core.Validation.ViscosityBounds.Oil.Validate(oilViscosity);
        Core.Validation.SaturationBounds.Oil.Validate(oilSaturation);
        // Depth is bound-checked in feet, the same unit every row compares in.
        Co2Bounds.ReservoirDepth.Validate(depth.Feet);

        var criteria = new List<ScreenCriterion>
        {
            ApiRow(apiGravity),
            ViscosityRow(oilViscosity),
            SaturationRow(oilSaturation),
            LithologyRow(lithology),
            DepthRow(depth),
        };

        // Without a C5–C12 value the row is left out rather than failed, so it cannot affect the
        // overall verdict.
        if (c5C12MolePercent is { } component)
        {
            criteria.Add(C5C12Row(component));
        }

        return new Co2Screen(Worst(criteria), criteria);
    }

    /// <summary>
    /// Screen the Taber et al. (1997) Table 3 immiscible-displacement-by-gas-or-LPG row.
    /// C5–C12 is a miscible-row criterion only and intentionally absent here.
    /// </summary>
    public static Co2Screen ByTaber1997ImmiscibleGas(
        double apiGravity,
        Viscosity oilViscosity,
        double oilSaturation,
        Length depth)
    {
        Core.Validation.GravityBounds.Api.Validate(apiGravity);
        Core.Validation.ViscosityBounds.Oil.Validate(oilViscosity);
        Core.Validation.SaturationBounds.Oil.Validate(oilSaturation);
        Co2Bounds.ReservoirDepth.Validate(depth.Feet);

        // Gravity uses ≥ while the other rows use strict comparisons, so 12.0 °API passes but
        // exactly 0.35 saturation or 1800 ft fails.
        var criteria = new List<ScreenCriterion>
        {
            new(
                "Oil gravity",
                apiGravity >= ImmiscibleMinApi ? ScreenVerdict.Pass : ScreenVerdict.Fail,
                FormattableString.Invariant($"{apiGravity:F1} °API"),
                FormattableString.Invariant($"> {ImmiscibleMinApi:F0} °API (immiscible-gas row)")),
            new(
                "Oil viscosity",
                oilViscosity.CP < ImmiscibleMaxOilViscosityCp ? ScreenVerdict.Pass : ScreenVerdict.Fail,
                FormattableString.Invariant($"{oilViscosity.CP:G4} cP"),
                FormattableString.Invariant($"< {ImmiscibleMaxOilViscosityCp:F0} cP")),
            new(
                "Oil saturation",
                oilSaturation > ImmiscibleMinOilSaturation ? ScreenVerdict.Pass : ScreenVerdict.Fail,
                Pct(oilSaturation) + " PV",
                FormattableString.Invariant($"> {Pct(ImmiscibleMinOilSaturation)} PV")),
            new(
                "Depth",
                depth.Feet > ImmiscibleMinDepthFt ? ScreenVerdict.Pass : ScreenVerdict.Fail,
                FormattableString.Invariant($"{depth.Feet:F0} ft"),
                FormattableString.Invariant($"> {ImmiscibleMinDepthFt:F0} ft")),
        };

        return new Co2Screen(Worst(criteria), criteria);
    }

    private static ScreenCriterion ApiRow(double api)
    {
        ScreenVerdict verdict = api >= MinApi ? ScreenVerdict.Pass : ScreenVerdict.Fail;
        string observed = FormattableString.Invariant($"{api:F1} °API");
        string guide = FormattableString.Invariant($"> {MinApi:F0} °API (mean {MeanApi:F0} °API)");

        return new ScreenCriterion("Oil gravity", verdict, observed, guide);
    }

    private static ScreenCriterion ViscosityRow(Viscosity oil)
    {
        ScreenVerdict verdict = oil.CP < MaxOilViscosityCp ? ScreenVerdict.Pass : ScreenVerdict.Fail;
        string observed = FormattableString.Invariant($"{oil.CP:G4} cP");
        string guide = FormattableString.Invariant($"< {MaxOilViscosityCp:F0} cP (mean {MeanOilViscosityCp:F1} cP)");

        return new ScreenCriterion("Oil viscosity", verdict, observed, guide);
    }

    private static ScreenCriterion SaturationRow(double so)
    {
        // For example, 0.20 fails, 0.35 gives Caution and 0.40 passes.
        ScreenVerdict verdict = so <= MinOilSaturation ? ScreenVerdict.Fail
            : so < 0.40 ? ScreenVerdict.Caution
            : ScreenVerdict.Pass;
        string observed = Pct(so) + " PV";
        string guide = FormattableString.Invariant($"> {Pct(MinOilSaturation)} PV (mean {Pct(MeanOilSaturation)})");

        return new ScreenCriterion("Oil saturation", verdict, observed, guide);
    }

    private static ScreenCriterion LithologyRow(ReservoirLithology lithology)
    {
        ScreenVerdict verdict = lithology == ReservoirLithology.Sandstone || lithology == ReservoirLithology.Carbonate
            ? ScreenVerdict.Pass
            : ScreenVerdict.Fail;

        return new ScreenCriterion("Formation type", verdict, lithology.ToString(), "Sandstone or carbonate (Table 3 CO2 row)");
    }

    private static ScreenCriterion DepthRow(Length depth)
    {
        // A depth of exactly 2500 ft fails.
        ScreenVerdict verdict = depth.Feet > MinDepthFt ? ScreenVerdict.Pass : ScreenVerdict.Fail;
        string observed = FormattableString.Invariant($"{depth.Feet:F0} ft");
        string guide = FormattableString.Invariant($"> {MinDepthFt:F0} ft");

        return new ScreenCriterion("Depth", verdict, observed, guide);
    }

    private static ScreenCriterion C5C12Row(double percent)
    {
        // For example, 15 mol% gives Caution and 9.9 mol% fails.
        ScreenVerdict verdict = percent >= MinC5C12MolePercent
            ? (percent >= HighC5C12MolePercent ? ScreenVerdict.Pass : ScreenVerdict.Caution)
            : ScreenVerdict.Fail;
        string observed = FormattableString.Invariant($"{percent:F1} mol%");
        string guide = FormattableString.Invariant($"high gasoline-range fraction (Pass ≥ {HighC5C12MolePercent:F0} mol%)");

        return new ScreenCriterion("C5–C12 fraction", verdict, observed, guide);
    }

    /// <summary>
    /// Rounds a fraction to a whole percent, so 0.35 becomes "35%".
    /// </summary>
    private static string Pct(double fraction) =>
        (fraction * 100.0).ToString("F0", CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// Returns Fail at the first failing row; otherwise Caution if any row cautions, else Pass,
    /// which is also the result for an empty list.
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
