using System;
using System.Globalization;

namespace Mimebex.Engineering.Thermodynamics.Electrolyte;

/// <summary>
/// The band an inhibited brine is qualified to be modelled inside, given per inhibitor as a
/// sodium chloride molality range and an inhibitor weight percent range.
/// </summary>
public static class InhibitedBrineQualification
{
    /// <summary>The inhibitor name for methanol.</summary>
    public const string Methanol = "methanol";

    /// <summary>The inhibitor name for ethylene glycol.</summary>
    public const string EthyleneGlycol = "ethylene glycol";

    /// <summary>The lowest sodium chloride molality qualified with methanol, mol/kg.</summary>
    public const double MethanolMinimumSaltMolality = 0.40972357766861156;

    /// <summary>The highest sodium chloride molality qualified with methanol, mol/kg.</summary>
    public const double MethanolMaximumSaltMolality = 2.1389459274469544;

    /// <summary>The lowest methanol weight percent qualified.</summary>
    public const double MethanolMinimumInhibitorWeightPercent = 5;

    /// <summary>The highest methanol weight percent qualified.</summary>
    public const double MethanolMaximumInhibitorWeightPercent = 35;

    /// <summary>The one sodium chloride molality qualified with ethylene glycol, mol/kg.</summary>
    public const double EthyleneGlycolSaltMolality = 0.40972357766861156;

    /// <summary>
    /// How far an ethylene glycol composition's sodium chloride molality may sit off
    /// <see cref="EthyleneGlycolSaltMolality"/>, mol/kg.
    /// </summary>
    public const double EthyleneGlycolSaltMolalityTolerance = 0.00023213;

    /// <summary>The lowest ethylene glycol weight percent qualified.</summary>
    public const double EthyleneGlycolMinimumInhibitorWeightPercent = 5;

    /// <summary>The highest ethylene glycol weight percent qualified.</summary>
    public const double EthyleneGlycolMaximumInhibitorWeightPercent = 40;

    /// <summary>The methanol weight percent up to which the low-concentration bands extend.</summary>
    public const double MethanolLowConcentrationBandsWeightPercent = 15;

    /// <summary>The methanol low-concentration bands' reach, mol/kg.</summary>
    public const double MethanolLowConcentrationBandsReach = 2.72;

    /// <summary>The methanol reach beyond the low-concentration bands, on weight.</summary>
    public const double MethanolBeyondLowConcentrationBandsReach = 10.95;

    /// <summary>The ethylene glycol weight percent up to which the low-concentration bands extend.</summary>
    public const double EthyleneGlycolLowConcentrationBandsWeightPercent = 15;

    /// <summary>The ethylene glycol low-concentration bands' reach, mol/kg.</summary>
    public const double EthyleneGlycolLowConcentrationBandsReach = 2.1;

    /// <summary>The ethylene glycol reach beyond the low-concentration bands, on weight.</summary>
    public const double EthyleneGlycolBeyondLowConcentrationBandsReach = 4.62;

    /// <summary>
    /// Builds the qualified band as text and throws on a null, empty or unknown inhibitor. It uses
    /// the invariant culture so the text reads the same under any locale. Molalities print at four
    /// decimals and weight percents without trailing zeros, so 0.40972357766861156 prints as 0.4097
    /// and 5 prints as 5.
    /// </summary>
    public static string RangeText(string inhibitor)
    {
        ArgumentException.ThrowIfNullOrEmpty(inhibitor);
        return inhibitor switch
        {
            Methanol =>
                $"sodium chloride at {Format(MethanolMinimumSaltMolality)} to " +
                $"{Format(MethanolMaximumSaltMolality)} mol/kg, methanol at " +
                $"{Weight(MethanolMinimumInhibitorWeightPercent)} to " +
                $"{Weight(MethanolMaximumInhibitorWeightPercent)} wt% of the aqueous " +
                "solution's total mass",
            EthyleneGlycol =>
                $"sodium chloride at {Format(EthyleneGlycolSaltMolality)} mol/kg to within " +
                $"{Format(EthyleneGlycolSaltMolalityTolerance)} mol/kg, ethylene glycol at " +
                $"{Weight(EthyleneGlycolMinimumInhibitorWeightPercent)} to " +
                $"{Weight(EthyleneGlycolMaximumInhibitorWeightPercent)} wt% of the aqueous " +
                "solution's total mass",
            _ => throw new ArgumentException(
                $"The inhibitor '{inhibitor}' is not one this model carries.", nameof(inhibitor)),
        };
    }

    /// <summary>
    /// Whether a composition lies inside the band this model is qualified to be modelled inside.
    /// </summary>
    /// <param name="inhibitor">The inhibitor's name.</param>
    /// <param name="saltMolality">The sodium chloride molality, mol/kg.</param>
    /// <param name="inhibitorWeightPercent">The inhibitor's weight percent of the mixture's total mass.</param>
    public static bool IsQualified(string inhibitor, double saltMolality, double inhibitorWeightPercent)
    {
        ArgumentException.ThrowIfNullOrEmpty(inhibitor);
        // NaN fails every comparison below anyway. Returning here also means that, with NaN input,
        // an unknown inhibitor name gives false instead of throwing.
        if (double.IsNaN(saltMolality) || double.IsNaN(inhibitorWeightPercent))
        {
            return false;
        }
        // Matching is ordinal and case-sensitive, so "Methanol" with a capital letter reaches the
        // default branch and throws.
        switch (inhibitor)
        {
            case Methanol:
                // Both ends are inclusive for salt and inhibitor alike, and an infinite value
                // fails.
                return saltMolality >= MethanolMinimumSaltMolality
                    && saltMolality <= MethanolMaximumSaltMolality
                    && inhibitorWeightPercent >= MethanolMinimumInhibitorWeightPercent
                    && inhibitorWeightPercent <= MethanolMaximumInhibitorWeightPercent;
            case EthyleneGlycol:
                // Ethylene glycol has a single qualified salt molality, accepted within the
                // tolerance on either side. That is about 0.40949 to 0.40996 mol/kg.
                return Math.Abs(saltMolality - EthyleneGlycolSaltMolality)
                        <= EthyleneGlycolSaltMolalityTolerance
                    && inhibitorWeightPercent >= EthyleneGlycolMinimumInhibitorWeightPercent
                    && inhibitorWeightPercent <= EthyleneGlycolMaximumInhibitorWeightPercent;
            // An unknown name throws rather than returning false, so callers can tell an
            // unqualified composition from an uncarried inhibitor.
            default:
                throw new ArgumentException(
                    $"The inhibitor '{inhibitor}' is not one this model carries.",
                    nameof(inhibitor));
        }
    }

    /// <summary>
    /// Whether an inhibitor weight percent lies beyond the low-concentration bands, that is above
    /// 15 weight percent for either inhibitor.
    /// </summary>
    public static bool IsBeyondLowConcentrationBands(string inhibitor, double inhibitorWeightPercent)
    {
        ArgumentException.ThrowIfNullOrEmpty(inhibitor);
        // NaN counts as not beyond the bands. With NaN input, an unknown inhibitor name returns
        // false instead of throwing.
        if (double.IsNaN(inhibitorWeightPercent))
        {
            return false;
        }
        // The comparison is strict, so exactly 15 weight percent still lies within the
        // low-concentration bands.
        return inhibitor switch
        {
            Methanol => inhibitorWeightPercent > 15,
            EthyleneGlycol => inhibitorWeightPercent > 15,
            _ => throw new ArgumentException(
                $"The inhibitor '{inhibitor}' is not one this model carries.",
                nameof(inhibitor)),
        };
    }

    /// <summary>
    /// Molalities print at four decimals, so the ethylene glycol tolerance 0.00023213 prints as
    /// 0.0002.
    /// </summary>
    private static string Format(double value) =>
        value.ToString("F4", CultureInfo.InvariantCulture);

    /// <summary>
    /// Drops trailing zeros, so 35 prints as 35 and 12.5 prints as 12.5.
    /// </summary>
    private static string Weight(double value) =>
        value.ToString("0.####", CultureInfo.InvariantCulture);
}
