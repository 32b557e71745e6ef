using System;
using System.Collections.Generic;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Chemical;

/// <summary>
/// Optimal-salinity estimates: the midpoint of a Winsor Type III window, the oil/water
/// solubilization crossing of a salinity scan, and the divalent-ion weighting of salinity.
/// </summary>
public static class OptimalSalinity
{
    /// <summary>The midpoint of the Winsor Type III window when the lower and upper salinity
    /// bounds are direct input. Returns the optimal salinity Cse*.</summary>
    public static Salinity FromTypeIiiWindow(Salinity typeIiiLower, Salinity typeIiiUpper)
    {
        SalinityBounds.Any.Validate(typeIiiLower, nameof(typeIiiLower));
        SalinityBounds.Any.Validate(typeIiiUpper, nameof(typeIiiUpper));
        // Equal limits are allowed, and a zero-width window returns that salinity.
        if (typeIiiUpper.Percent < typeIiiLower.Percent)
        {
            throw new ArgumentOutOfRangeException(nameof(typeIiiUpper), typeIiiUpper.Percent,
                $"Type III upper salinity ({typeIiiUpper.Percent} %) must be at least the lower limit ({typeIiiLower.Percent} %).");
        }
        // For example, a window of 2 % to 4 % gives Cse* = 3 %.
        return Salinity.FromPercent(0.5 * (typeIiiLower.Percent + typeIiiUpper.Percent));
    }

    /// <summary>The Healy–Reed curve-crossing method: Cse* is the salinity where the oil and
    /// water solubilization curves cross (No = Nw). Takes a strictly increasing salinity scan,
    /// interpolates linearly between points, and requires exactly one crossing.</summary>
    public static Salinity FromSalinityScan(IReadOnlyList<SalinityScanPoint> scan)
    {
        ArgumentNullException.ThrowIfNull(scan);
        // A single point cannot bracket a crossing; an exact No = Nw point alone is still refused.
        if (scan.Count < 2)
        {
            throw new ArgumentException("A Healy–Reed salinity scan needs at least two bottle-test points.",
                nameof(scan));
        }

        for (int i = 0; i < scan.Count; i++)
        {
            // A null entry is reported with its index instead of failing later on a member access.
            var point = scan[i] ?? throw new ArgumentException($"Scan point {i} is null.", nameof(scan));
            SalinityBounds.Any.Validate(point.Salinity, "point.Salinity");
            ChemicalBounds.SolubilizationRatio.Validate(point.OilSolubilization, "point.OilSolubilization");
            ChemicalBounds.SolubilizationRatio.Validate(point.WaterSolubilization, "point.WaterSolubilization");
            // Strictly increasing salinities give every interval a positive width. Duplicate
            // salinities are refused.
            if (i > 0 && point.Salinity.Percent <= scan[i - 1].Salinity.Percent)
            {
                throw new ArgumentException($"Salinity scan must be strictly increasing. Point {i} ({point.Salinity.Percent} %) does not exceed point {i - 1} ({scan[i - 1].Salinity.Percent} %).",
                    nameof(scan));
            }
        }

        // Exact equalities at scan points are collected first. The interval loop skips any
        // interval with a zero-difference end, so such a point is never counted twice.
        var crossings = new List<double>();
        for (int i = 0; i < scan.Count; i++)
        {
            if (scan[i].OilSolubilization == scan[i].WaterSolubilization)
            {
                crossings.Add(scan[i].Salinity.Percent);
            }
        }
        for (int i = 0; i < scan.Count - 1; i++)
        {
            double leftDiff = scan[i].OilSolubilization - scan[i].WaterSolubilization;
            double rightDiff = scan[i + 1].OilSolubilization - scan[i + 1].WaterSolubilization;
            // A positive product means no sign change in No − Nw across the interval. Two adjacent
            // exact-equality points still count as two crossings.
            if (leftDiff == 0 || rightDiff == 0 || leftDiff * rightDiff > 0)
            {
                continue;
            }
            // The signs differ here, so the fraction lies strictly in (0, 1). For example, −3 at 1
            // % and +1 at 2 % give 0.75, so Cse* = 1.75 %.
            double fraction = leftDiff / (leftDiff - rightDiff);
            double left = scan[i].Salinity.Percent;
            double right = scan[i + 1].Salinity.Percent;
            crossings.Add(left + (fraction * (right - left)));
        }

        // No crossing (the curves never meet in the scanned range) and several crossings both
        // throw. No crossing is chosen on the caller's behalf.
        if (crossings.Count != 1)
        {
            throw new ArgumentException(
                $"Healy–Reed Cse* requires exactly one No = Nw crossing. This scan has {crossings.Count}.",
                nameof(scan));
        }

        var cseStar = Salinity.FromPercent(crossings[0]);
        SalinityBounds.Any.Validate(cseStar, nameof(cseStar));
        return cseStar;
    }

    /// <summary>The divalent-weighted effective salinity: Se = anion salinity × (1 + ψ · φ_c),
    /// where φ_c is the divalent fraction. No universal ψ value exists; the caller supplies the
    /// ψ the surfactant system's correlation justifies, within the [0, 100] hard bound.</summary>
    /// <param name="anionSalinity">The anion salinity of the formation water.</param>
    /// <param name="divalentFraction">φ_c, the divalent fraction — derived from the brine
    /// composition.</param>
    /// <param name="divalentWeighting">ψ, the weighting multiplier — empirical and
    /// system-dependent.</param>
    public static Salinity EffectiveByGloverHirasaki(Salinity anionSalinity, double divalentFraction,
        double divalentWeighting)
    {
        SalinityBounds.Any.Validate(anionSalinity, nameof(anionSalinity));
        ChemicalBounds.DivalentFraction.Validate(divalentFraction, nameof(divalentFraction));
        ChemicalBounds.DivalentWeighting.Validate(divalentWeighting, nameof(divalentWeighting));

        // ψ·φ_c can reach 100, multiplying salinity by up to 101, so a valid anion salinity can
        // produce a result that fails the check below. For example, 3 % with ψ = 2 and φ_c = 0.25
        // gives 4.5 %.
        var result = Salinity.FromPercent(anionSalinity.Percent * (1.0 + (divalentWeighting * divalentFraction)));
        SalinityBounds.Any.Validate(result, nameof(result));
        return result;
    }

    /// <summary>The inverse of <see cref="EffectiveByGloverHirasaki"/> — the optimal salinity in
    /// hard brine is the soft-brine optimal salinity divided by (1 + ψ · φ_c).</summary>
    public static Salinity ShiftedByHardness(Salinity softOptimalSalinity, double divalentFraction,
        double divalentWeighting)
    {
        SalinityBounds.Any.Validate(softOptimalSalinity, nameof(softOptimalSalinity));
        ChemicalBounds.DivalentFraction.Validate(divalentFraction, nameof(divalentFraction));
        ChemicalBounds.DivalentWeighting.Validate(divalentWeighting, nameof(divalentWeighting));

        // This is the same factor as in EffectiveByGloverHirasaki, so 4.5 % with ψ = 2 and φ_c =
        // 0.25 returns 3 %.
        double denominator = 1.0 + (divalentWeighting * divalentFraction);
        // The divisor is positive here: the two Validate calls above bound ψ to [0, 100] and
        // φ_c to [0, 1], so 1 + ψ·φ_c lies in [1, 101].
        var shifted = Salinity.FromPercent(softOptimalSalinity.Percent / denominator);
        SalinityBounds.Any.Validate(shifted, nameof(shifted));
        return shifted;
    }
}

/// <summary>One salinity point in a Healy–Reed salinity scan used by
/// <see cref="OptimalSalinity.FromSalinityScan"/>.</summary>
public sealed class SalinityScanPoint
{
    /// <summary>
    /// The scan point stores its values unvalidated. FromSalinityScan checks each point before use.
    /// </summary>
    public SalinityScanPoint(Salinity salinity, double oilSolubilization, double waterSolubilization)
    {
        Salinity = salinity;
        OilSolubilization = oilSolubilization;
        WaterSolubilization = waterSolubilization;
    }

    public Salinity Salinity { get; }

    public double OilSolubilization { get; }

    public double WaterSolubilization { get; }
}
