using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Todd-Longstaff partial-mixing viscosity for polymer facilities engineering.
/// </summary>
public static class Mixing
{
    /// <summary>
    /// Todd–Longstaff partial-mixing model with mixing parameter <c>ω</c>.
    /// <code>
    /// μ_p  = μ^ω · μ_max^(1−ω)
    /// μ_w' = μ^ω · μ_w0^(1−ω)
    /// μ_w  = [ (1 − φ)/μ_w' + φ/μ_p ]⁻¹
    /// </code>
    /// where μ is the measured mixed-solution viscosity, μ_w0 the supplied
    /// <paramref name="waterViscosity"/>, μ_max the viscosity at the maximum
    /// polymer concentration and φ the concentration fraction.
    /// <para>
    /// Returns both the resulting water viscosity and the partial polymer
    /// viscosity together with their multipliers against the supplied
    /// <paramref name="waterViscosity"/>.
    /// </para>
    /// </summary>
    public static ToddLongstaffResult ByToddLongstaff1972(
        Viscosity mixedSolutionViscosity,
        Viscosity waterViscosity,
        Viscosity mixedAtMaxConcentration,
        double concentrationFraction,
        double omega)
    {
        ViscosityBounds.Any.Validate(mixedSolutionViscosity, nameof(mixedSolutionViscosity));
        ViscosityBounds.Any.Validate(waterViscosity, nameof(waterViscosity));
        ViscosityBounds.Any.Validate(mixedAtMaxConcentration, nameof(mixedAtMaxConcentration));
        PolymerBounds.ConcentrationFraction.Validate(concentrationFraction, nameof(concentrationFraction));
        PolymerBounds.MixingParameter.Validate(omega, nameof(omega));

        double mu = mixedSolutionViscosity.CP;
        double muWater = waterViscosity.CP;
        double muMixedMax = mixedAtMaxConcentration.CP;

        // Example: ω = 0.5, μ = 4 cP, μ_max = 16 cP and μ_w0 = 1 cP give μ_p = 2 · 4 = 8 cP and
        // μ_w' = 2 · 1 = 2 cP. ω = 1 makes both equal μ; ω = 0 makes them μ_max and μ_w0.
        double muTlW = Math.Pow(mu, omega) * Math.Pow(muMixedMax, 1.0 - omega);
        double muTlWater = Math.Pow(mu, omega) * Math.Pow(muWater, 1.0 - omega);

        // Harmonic weighting: 1/μ_w = (1−φ)/μ_tlWater + φ/μ_tlW.
        double phi = concentrationFraction;
        // Continuing the example with φ = 0.5: 0.25 + 0.0625 = 0.3125, so μ_w = 3.2 cP. φ = 0
        // gives μ_w', and φ = 1 gives μ_p.
        double invMuWater = (1.0 - phi) / muTlWater + phi / muTlW;
        double muWaterResult = 1.0 / invMuWater;

        var waterViscosityResult = Viscosity.FromCP(muWaterResult);
        var polymerViscosityResult = Viscosity.FromCP(muTlW);
        ViscosityBounds.Any.Validate(waterViscosityResult, "water");
        ViscosityBounds.Any.Validate(polymerViscosityResult, "polymer");

        // Both multipliers divide by the supplied water viscosity. In the example they are 3.2 and
        // 8.
        double waterMultiplier = muWaterResult / muWater;
        double polymerMultiplier = muTlW / muWater;

        // The multipliers are checked even though both viscosities passed their bounds, since each
        // ratio is a division by μ_w0.
        if (!double.IsFinite(waterMultiplier) || waterMultiplier <= 0.0
            || !double.IsFinite(polymerMultiplier) || polymerMultiplier <= 0.0)
        {
            throw new ArgumentException("Todd–Longstaff multipliers must be finite and positive.");
        }

        return new ToddLongstaffResult(waterViscosityResult, polymerViscosityResult, waterMultiplier, polymerMultiplier);
    }
}
