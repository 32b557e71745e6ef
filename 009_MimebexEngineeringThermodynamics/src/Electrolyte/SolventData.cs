/*
 * Resolves a solvent label to its dielectric formula and molecular diameter through one dictionary
 * with ordinal keys, which TryGet reads. Matching is exact and case-sensitive, so a label must
 * equal one of the constants character for character; a null or unknown label yields false and a
 * null species. SolventSpecies evaluates the dielectric formula and its first and second
 * temperature derivatives from one five-coefficient array, so the three methods must stay
 * term-for-term consistent whenever the formula changes.
 */
using System;
using System.Collections.Generic;

namespace Mimebex.Engineering.Thermodynamics.Electrolyte;

/// <summary>
/// The solvent-side data the brine integration needs: each solvent's five-coefficient
/// dielectric formula and its diameter. The fourteen labels are the qualified solvent set;
/// labels resolve to this vendored data only.
/// </summary>
internal static class SolventData
{
    /// <summary>
    /// Each constant is both a dictionary key and the stored Name of its species, so renaming one
    /// changes what callers must pass.
    /// </summary>
    internal const string Water = "water";
    internal const string Methane = "methane";
    internal const string Methanol = "methanol";
    internal const string EthyleneGlycol = "ethylene glycol";
    internal const string CarbonDioxide = "carbon dioxide";
    internal const string Ethane = "ethane";
    internal const string Propane = "propane";
    internal const string NormalButane = "n-butane";
    internal const string IsoButane = "i-butane";
    internal const string NormalPentane = "n-pentane";
    internal const string IsoPentane = "i-pentane";
    internal const string NormalHexane = "n-hexane";
    internal const string NormalHeptane = "n-heptane";
    internal const string Nitrogen = "nitrogen";

    /// <summary>
    /// Names the same fourteen labels as the dictionary's keys, in a fixed order; a new solvent
    /// belongs in both places.
    /// </summary>
    internal static IReadOnlyList<string> QualifiedSolventNames { get; } =
    [
        Water, Methane, Methanol, EthyleneGlycol, CarbonDioxide, Ethane,
        Propane, NormalButane, IsoButane, NormalPentane, IsoPentane,
        NormalHexane, NormalHeptane, Nitrogen,
    ];

    internal static bool TryGet(string? name, out SolventSpecies? species)
    {
        // Null is rejected before the lookup because Dictionary.TryGetValue throws
        // ArgumentNullException on a null key.
        if (name is null)
        {
            species = null;
            return false;
        }
        // An unknown label returns false, with species set to null by TryGetValue.
        return Species.TryGetValue(name, out species);
    }

    // Coefficients are c1..c5 of the dielectric formula; diameters are in angstroms.
    private static readonly Dictionary<string, SolventSpecies> Species = new(StringComparer.Ordinal)
    {
        [Water] = new()
        {
            Name = Water,
            DielectricCoefficients =
            [
                -19.2905, 29814.5, -0.019678, 0.000132, -3.11e-07,
            ],
            DiameterAngstrom = 2.52,
        },
        [Methane] = new()
        {
            Name = Methane,
            DielectricCoefficients =
            [
                2, 0, 0, 0, 0,
            ],
            DiameterAngstrom = 2.52,
        },
        [Methanol] = new()
        {
            Name = Methanol,
            DielectricCoefficients =
            [
                -5.3743, 11351.85, 0, 0, 0,
            ],
            DiameterAngstrom = 3.626,
        },
        [EthyleneGlycol] = new()
        {
            Name = EthyleneGlycol,
            DielectricCoefficients =
            [
                -18.46, 16744, 0, 0, 0,
            ],
            DiameterAngstrom = 3.626,
        },
        [CarbonDioxide] = new()
        {
            Name = CarbonDioxide,
            DielectricCoefficients =
            [
                2, 0, 0, 0, 0,
            ],
            DiameterAngstrom = 2.34,
        },
        [Ethane] = new()
        {
            Name = Ethane,
            DielectricCoefficients =
            [
                2, 0, 0, 0, 0,
            ],
            DiameterAngstrom = 3.264673065,
        },
        [Propane] = new()
        {
            Name = Propane,
            DielectricCoefficients =
            [
                2, 0, 0, 0, 0,
            ],
            DiameterAngstrom = 3.320577362,
        },
        [NormalButane] = new()
        {
            Name = NormalButane,
            DielectricCoefficients =
            [
                -19.2905, 29814.5, -0.019678, 0.013189, 0.031144,
            ],
            DiameterAngstrom = 2.9125,
        },
        [IsoButane] = new()
        {
            Name = IsoButane,
            DielectricCoefficients =
            [
                -19.2905, 29814.5, -0.019678, 0.000132, -3.11e-07,
            ],
            DiameterAngstrom = 3.08101622,
        },
        [NormalPentane] = new()
        {
            Name = NormalPentane,
            DielectricCoefficients =
            [
                -19.2905, 29814.5, -0.019678, 0.013189, 0.031144,
            ],
            DiameterAngstrom = 5.784,
        },
        [IsoPentane] = new()
        {
            Name = IsoPentane,
            DielectricCoefficients =
            [
                -19.2905, 29814.5, -0.019678, 0.013189, 0.031144,
            ],
            DiameterAngstrom = 5.784,
        },
        [NormalHexane] = new()
        {
            Name = NormalHexane,
            DielectricCoefficients =
            [
                -19.2905, 29814.5, -0.019678, 0.013189, 0.031144,
            ],
            DiameterAngstrom = 5.949,
        },
        [NormalHeptane] = new()
        {
            Name = NormalHeptane,
            DielectricCoefficients =
            [
                2, 0, 0, 0, 0,
            ],
            DiameterAngstrom = 2.52,
        },
        [Nitrogen] = new()
        {
            Name = Nitrogen,
            DielectricCoefficients =
            [
                -19.2905, 29814.5, -0.019678, 0.013189, 0.031144,
            ],
            DiameterAngstrom = 3.132506748,
        },
    };
}

/// <summary>
/// Holds one solvent's five dielectric coefficients and diameter, and evaluates the dielectric
/// formula and its temperature derivatives from them.
/// </summary>
internal sealed class SolventSpecies
{
    internal required string Name { get; init; }

    /// <summary>The dielectric formula's five coefficients:
    /// EPSILON = c1 + c2/T + c3*T + c4*T^2 + c5*T^3.</summary>
    internal required double[] DielectricCoefficients { get; init; }

    internal required double DiameterAngstrom { get; init; }

    internal double DielectricConstant(double temperature)
    {
        // Indexes c[0] through c[4], so an array shorter than five throws
        // IndexOutOfRangeException, and any entries past the fifth are ignored.
        double[] c = DielectricCoefficients;
        // For water at 298.15 the terms are -19.2905, 99.9983, -5.8670, 11.7339 and -8.2426,
        // summing to about 78.33; entries with coefficients 2, 0, 0, 0, 0 give 2 at every
        // temperature.
        return c[0] + c[1] / temperature + c[2] * temperature
             + c[3] * temperature * temperature
             + c[4] * Math.Pow(temperature, 3.0);
    }

    /// <summary>
    /// Differentiates DielectricConstant term by term: c[0] drops out, c[1]/T becomes -c[1]/T², and
    /// c[3]·T² and c[4]·T³ become 2·c[3]·T and 3·c[4]·T²; the result is zero for the constant-2
    /// entries.
    /// </summary>
    internal double DielectricConstantDerivative(double temperature)
    {
        double[] c = DielectricCoefficients;
        return -c[1] / (temperature * temperature) + c[2]
             + 2.0 * c[3] * temperature
             + 3.0 * c[4] * temperature * temperature;
    }

    /// <summary>
    /// Differentiates DielectricConstantDerivative once more, so c[0] and c[2] both vanish and
    /// -c[1]/T² turns into 2·c[1]/T³.
    /// </summary>
    internal double DielectricConstantSecondDerivative(double temperature)
    {
        double[] c = DielectricCoefficients;
        return 2.0 * c[1] / Math.Pow(temperature, 3.0)
             + 2.0 * c[3] + 6.0 * c[4] * temperature;
    }
}
