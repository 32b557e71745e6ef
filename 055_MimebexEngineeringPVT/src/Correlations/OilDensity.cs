using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Provides methods for estimating the in-situ density of oil under varying gas solubility and formation volume
/// conditions.
/// </summary>
/// <remarks>The OilDensity class offers a static method to calculate oil density by combining the specific
/// gravity of oil, the specific gravity of associated gas, the solution gas-oil ratio, and the oil formation volume
/// factor. This is commonly used in petroleum engineering to determine how much gas is dissolved in oil at a given
/// pressure and temperature. All methods are stateless and thread-safe.</remarks>
public static class OilDensity
{
    /// <summary>
    /// Calculates the in-situ oil density (lbm/ft³) based on solution gas‑oil ratio (Rso) and formation volume factor (Bo).
    /// </summary>
    /// <param name="SGoil">Specific gravity of the stock‑tank oil (dimensionless, water = 1).</param>
    /// <param name="SGgas">Specific gravity of dissolved gas (air = 1).</param>
    /// <param name="Rso">Solution gas‑oil ratio (SCF/STB).</param>
    /// <param name="Bo">Oil formation volume factor (rb/STB).</param>
    /// <returns>Oil density in lbm/ft³.</returns>
    public static Density WithSolutionGas(
        OilSpecificGravity SGoil,
        GasSpecificGravity SGgas,
        SolutionRelation Rso,
        VolumeFactor Bo)
    {

        GravityBounds.Oil.Validate(SGoil.Dmnl, "SGoil.Dmnl");

        GravityBounds.Gas.Validate(SGgas.Dmnl, "SGgas.Dmnl");

        GorBounds.Solution.Validate(Rso.ScfPerStb, "Rso.ScfPerStb");

        FvfBounds.Oil.Validate(Bo.BblPerStb, "Bo.BblPerStb");

        // Turns the dissolved-gas term into mass per stock-tank volume. For example, SGgas 0.7 and
        // Rso 600 add 0.0136·0.7·600 ≈ 5.71 lbm/ft³.
        const double lbPerFt3FromStbPerBbl = 0.0136;

        // Stock-tank oil mass plus dissolved-gas mass, divided by Bo, gives mass per reservoir
        // volume. Bo must be positive, which relies on FvfBounds.Oil.
        Density result = Density.FromLbPerFt3(
            (Density.WaterDensitySc.LbPerFt3 * SGoil.Dmnl +
             lbPerFt3FromStbPerBbl * SGgas.Dmnl * Rso.ScfPerStb) /
            Bo.BblPerStb);

        DensityBounds.Oil.Validate(result, nameof(result));
        return result;
    }
}
