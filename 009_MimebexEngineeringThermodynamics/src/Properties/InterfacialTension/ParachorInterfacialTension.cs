/*
 * Computes the interfacial tension between a liquid and a vapour phase by the Macleod–Sugden rule.
 * Each component adds its parachor times the difference between its liquid and vapour molar
 * concentrations, and that sum is raised to the fourth power. Inputs are checked before and during
 * one pass over the components, and densities are converted to mol/cm³ so the result comes out in
 * dyne/cm before it is scaled to N/m.
 */
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Properties.InterfacialTension;

/// <summary>
/// Macleod–Sugden parachor interfacial tension. Component parachors are in
/// <c>cm^3·(dyne/cm)^0.25/mol</c>; molar densities are model input in
/// <c>mol/m^3</c>.
/// </summary>
public sealed class ParachorInterfacialTension : IInterfacialTensionModel
{
    /// <summary>
    /// 1 mol/m³ is 1e-6 mol/cm³, which matches the cm³ in the parachor unit.
    /// </summary>
    private const double MolesPerCubicMetreToMolesPerCubicCentimetre = 1e-6;
    /// <summary>
    /// 1 dyne/cm equals 1e-3 N/m.
    /// </summary>
    private const double DynePerCentimetreToNewtonPerMetre = 1e-3;

    public string Name => "Parachor";

    public double Calculate(
        double[] liquidMoleFractions,
        double[] vaporMoleFractions,
        Component[] components,
        double liquidMolarDensity,
        double vaporMolarDensity)
    {
        ArgumentNullException.ThrowIfNull(liquidMoleFractions);
        ArgumentNullException.ThrowIfNull(vaporMoleFractions);
        ArgumentNullException.ThrowIfNull(components);
        if (liquidMoleFractions.Length != components.Length || vaporMoleFractions.Length != components.Length)
            throw new ArgumentException("Phase compositions and the component list have different lengths.", nameof(components));
        if (components.Length == 0)
            throw new ArgumentException("Interfacial tension needs at least one component.", nameof(components));
        // Written as !(x > 0) so that NaN also fails. A zero vapour density is accepted and drops
        // the vapour term.
        if (!(liquidMolarDensity > 0.0) || !double.IsFinite(liquidMolarDensity))
            throw new ArgumentOutOfRangeException(nameof(liquidMolarDensity), liquidMolarDensity, "Liquid molar density must be positive and finite.");
        if (!(vaporMolarDensity >= 0.0) || !double.IsFinite(vaporMolarDensity))
            throw new ArgumentOutOfRangeException(nameof(vaporMolarDensity), vaporMolarDensity, "Vapour molar density must be non-negative and finite.");

        var liquidFractionSum = 0.0;
        var vaporFractionSum = 0.0;
        var numerator = 0.0;
        for (var i = 0; i < components.Length; i++)
        {
            var liquidFraction = liquidMoleFractions[i];
            var vaporFraction = vaporMoleFractions[i];
            // A negative, NaN or infinite fraction in either phase raises an error.
            if (!(liquidFraction >= 0.0) || !double.IsFinite(liquidFraction) ||
                !(vaporFraction >= 0.0) || !double.IsFinite(vaporFraction))
                throw new ArgumentOutOfRangeException(nameof(liquidMoleFractions), liquidFraction, "A mole fraction must be finite and non-negative.");

            // Sums are only checked for being positive, and fractions are not normalised, so they
            // enter the numerator as given.
            liquidFractionSum += liquidFraction;
            vaporFractionSum += vaporFraction;
            // A component absent from both phases adds nothing, so its parachor need not be set.
            if (liquidFraction == 0.0 && vaporFraction == 0.0)
                continue;

            var parachor = components[i].Parachor;
            if (!parachor.HasValue || !(parachor.Value > 0.0) || !double.IsFinite(parachor.Value))
                throw new ArgumentOutOfRangeException(nameof(components), components[i].Name, $"Component '{components[i].Name}' has no positive parachor.");

            // Example: parachor 100 with liquid fraction 1 at 10000 mol/m³ and vapour density 0
            // gives 100 × 0.01 = 1, so the tension is 1⁴ = 1 dyne/cm, returned as 1e-3 N/m.
            numerator += parachor.Value * MolesPerCubicMetreToMolesPerCubicCentimetre *
                         (liquidFraction * liquidMolarDensity - vaporFraction * vaporMolarDensity);
        }

        if (!(liquidFractionSum > 0.0))
            throw new ArgumentOutOfRangeException(nameof(liquidMoleFractions), liquidFractionSum, "Liquid mole fractions must have a positive sum.");
        if (!(vaporFractionSum > 0.0))
            throw new ArgumentOutOfRangeException(nameof(vaporMoleFractions), vaporFractionSum, "Vapour mole fractions must have a positive sum.");
        // A negative sum is rejected before the fourth power would hide its sign. A zero sum
        // passes and returns zero.
        if (!double.IsFinite(numerator) || numerator < 0.0)
            throw new ArgumentOutOfRangeException(nameof(liquidMolarDensity), numerator, "The liquid parachor density is not above the vapour. The Macleod–Sugden root is not real.");

        var macleodSugden = numerator * numerator * numerator * numerator;
        return macleodSugden * DynePerCentimetreToNewtonPerMetre;
    }
}
