using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Water density using McCain correlation (Eq. 20.17).
/// </summary>
public static class WaterDensity
{
    /// <summary>
    /// Gets the water density using McCain correlation with no volume factor correction.
    /// </summary>
    /// <param name="S">Weight percent of NaCl equivalent of the brine.</param>
    /// <returns>Water density at reservoir conditions with Bw=1 [lb/ft³].</returns>
    /// <example>
    /// <code>
    /// var salinity = new Salinity(8.0);  // 8% NaCl equivalent
    /// var density = WaterDensity.ByMcCain(salinity);
    /// </code>
    /// </example>
    public static Density ByMcCain(Salinity S)
    {
        // The density is quadratic in weight percent. S = 0 gives 62.368 lb/ft³, and S = 8 gives
        // 62.368 + 3.509 + 0.102 ≈ 65.98 lb/ft³.
        SalinityBounds.Any.Validate(S, nameof(S));

        // From Chapter 19 Reservoir Fluid Properties:
        // Density of Water (no volume factor correction) - Correlation by McCain [eq 19.37]
        var result = Density.FromLbPerFt3(62.368 + 0.438603 * S.Percent + 0.00160074 * S.Percent * S.Percent);
        DensityBounds.Water.Validate(result, nameof(result));
        return result;
    }

    /// <summary>
    /// Gets the water density using McCain correlation with volume factor correction.
    /// </summary>
    /// <param name="S">Weight percent of NaCl equivalent of the brine.</param>
    /// <param name="Bw">Formation volume factor of water. Units: bbl/STB.</param>
    /// <returns>Water density at reservoir conditions [lb/ft³].</returns>
    /// <example>
    /// <code>
    /// var salinity = new Salinity(8.0);  // 8% NaCl equivalent
    /// var bw = VolumeFactor.FromBblPerStb(1.15);  // Water FVF
    /// var density = WaterDensity.ByMcCain(salinity, bw);
    /// </code>
    /// </example>
    public static Density ByMcCain(Salinity S, VolumeFactor Bw)
    {
        FvfBounds.Water.Validate(Bw.BblPerStb, "Bw.BblPerStb");
        // The Bw = 1 density is divided by Bw. For example, 65.98 / 1.15 ≈ 57.37 lb/ft³. Bw is
        // range-checked before it is used as a divisor.
        var result = Density.FromLbPerFt3(ByMcCain(S).LbPerFt3 / Bw.BblPerStb);
        // This is checked again because dividing by Bw can move a value that passed at Bw = 1 out
        // of the water range.
        DensityBounds.Water.Validate(result, nameof(result));
        return result;
    }
}
