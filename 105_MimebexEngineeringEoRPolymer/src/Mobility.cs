using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Displacement-fluid mobility resistance factor, residual resistance factor, and
/// adsorption-scaled permeability reduction.
/// </summary>
public static class Mobility
{
    /// <summary>
    /// Resistance factor rf = λw / λp = (k_w / μ_w) / (k_p / μ_p), the standard
    /// displacement-fluid mobility reduction. With k_w == k_p it reduces to
    /// μ_p / μ_w.
    /// </summary>
    public static double ResistanceFactor(
        Viscosity polymerViscosity,
        Viscosity waterViscosity)
    {
        // Equal permeabilities cancel, leaving μ_p/μ_w. Example: 20 cP over 0.5 cP gives 40.
        return ResistanceFactor(polymerViscosity, waterViscosity, 1.0, 1.0);
    }

    /// <summary>
    /// Resistance factor for the polymer and water flowing at different
    /// permeabilities: rf = (k_w/k_p) · (μ_p/μ_w).
    /// </summary>
    public static double ResistanceFactor(
        Viscosity polymerViscosity,
        Viscosity waterViscosity,
        double polymerPermeability,
        double waterPermeability)
    {
        ViscosityBounds.Any.Validate(polymerViscosity, nameof(polymerViscosity));
        ViscosityBounds.Any.Validate(waterViscosity, nameof(waterViscosity));
        PermeabilityBounds.Positive.Validate(polymerPermeability, nameof(polymerPermeability));
        PermeabilityBounds.Positive.Validate(waterPermeability, nameof(waterPermeability));

        // Example: with k_w = 100 and k_p = 50, the 40 above doubles to 80.
        double rf = (waterPermeability / polymerPermeability) * (polymerViscosity.CP / waterViscosity.CP);
        PolymerBounds.ResistanceFactor.Validate(rf, nameof(rf));
        return rf;
    }

    /// <summary>
    /// Residual resistance factor from permeability before and after polymer
    /// injection: RRF = k_before / k_after.
    /// </summary>
    public static double ResidualResistanceFactor(double permeabilityBefore, double permeabilityAfter)
    {
        PermeabilityBounds.Positive.Validate(permeabilityBefore, nameof(permeabilityBefore));
        PermeabilityBounds.Positive.Validate(permeabilityAfter, nameof(permeabilityAfter));
        // Rejecting a permeability increase keeps RRF at or above 1. Equal permeabilities give
        // exactly 1.
        if (permeabilityAfter > permeabilityBefore)
        {
            throw new ArgumentOutOfRangeException(
                nameof(permeabilityAfter),
                permeabilityAfter,
                "Residual resistance factor requires permeability after polymer ≤ permeability before.");
        }

        // Example: 200 mD before and 50 mD after give RRF = 4.
        double rrf = permeabilityBefore / permeabilityAfter;
        PolymerBounds.ResidualResistanceFactor.Validate(rrf, nameof(rrf));
        return rrf;
    }

    /// <summary>
    /// Adsorption-scaled permeability-reduction factor RK:
    /// linear in C* between 1 at C* = 0 and RRF at C* = Cads,max.
    /// </summary>
    public static double PermeabilityReduction(
        double residualResistanceFactor,
        double adsorbed,
        double adsorbedMaximum)
    {
        PolymerBounds.ResidualResistanceFactor.Validate(residualResistanceFactor, nameof(residualResistanceFactor));
        PolymerBounds.AdsorbedConcentration.Validate(adsorbed, nameof(adsorbed));
        PolymerBounds.AdsorbedConcentration.Validate(adsorbedMaximum, nameof(adsorbedMaximum));
        // A zero maximum would divide by zero in the interpolation below.
        if (adsorbedMaximum <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(adsorbedMaximum), adsorbedMaximum, "Cads,max must be positive.");
        }

        // Capping C* at Cads,max keeps RK from exceeding the supplied RRF when that RRF is at
        // least 1.
        if (adsorbed > adsorbedMaximum)
        {
            throw new ArgumentOutOfRangeException(nameof(adsorbed), adsorbed, "Adsorbed concentration must not exceed Cads,max.");
        }

        // Example: RRF = 4 at half the maximum adsorption gives 1 + 3 · 0.5 = 2.5.
        return 1.0 + (residualResistanceFactor - 1.0) * (adsorbed / adsorbedMaximum);
    }
}
