using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Bulk rheology of the propagating polymer bank: Flory-Huggins concentration dependence, the Carreau (1972) and
/// Ostwald-de Waele (1925) shear-rate dependence, and Arrhenius temperature dependence.
/// </summary>
/// <remarks>Flory-Huggins μ_p/μ_w = 1 + (A1·Cₚ + A2·Cₚ² + A3·Cₚ³)·S^m, the Carreau model with exponent (n − 1)/2,
/// the power-law model, and Arrhenius μ(T) = μ_ref·exp(E/R·(1/T − 1/T_ref)).</remarks>
public static class BulkRheology
{
    /// <summary>
    /// Universal gas constant in J/(mol·K) (used by the Arrhenius propagation of polymer solution
    /// viscosity).
    /// </summary>
    public const double GasConstant = 8.314462618;

    /// <summary>
    /// Flory-Huggins zero-shear polymer-solution viscosity μ_p = μ_w · [1 + (A1·Cₚ + A2·Cₚ² + A3·Cₚ³)·S^m].
    /// </summary>
    /// <param name="waterViscosity">Injected-brine viscosity μ_w.</param>
    /// <param name="concentration">Polymer concentration Cₚ, used in weight percent.</param>
    /// <param name="a1">Flory-Huggins linear coefficient (per wt %).</param>
    /// <param name="a2">Flory-Huggins quadratic coefficient (per wt %²).</param>
    /// <param name="a3">Flory-Huggins cubic coefficient (per wt %³). Set 0 for the quadratic form.</param>
    /// <param name="effectiveSalinity">Dimensionless brine-salinity factor S; 1 = no salinity dependence.</param>
    /// <param name="salinityExponent">Salinity exponent m; the correlation factor is S^m. 0 = no salinity dependence.</param>
    public static Viscosity ByFloryHuggins(
        Viscosity waterViscosity,
        PolymerConcentration concentration,
        double a1,
        double a2,
        double a3,
        double effectiveSalinity = 1.0,
        double salinityExponent = 0.0)
    {
        ViscosityBounds.Any.Validate(waterViscosity, nameof(waterViscosity));
        PolymerBounds.Concentration.Validate(concentration, nameof(concentration));
        PolymerBounds.FloryCoefficient.Validate(a1, nameof(a1));
        PolymerBounds.FloryCoefficient.Validate(a2, nameof(a2));
        PolymerBounds.FloryCoefficient.Validate(a3, nameof(a3));
        PolymerBounds.EffectiveSalinity.Validate(effectiveSalinity, nameof(effectiveSalinity));
        PolymerBounds.SalinityExponent.Validate(salinityExponent, nameof(salinityExponent));

        double c = concentration.WeightPercent; // Cp in wt %.
        double salinityFactor = salinityExponent == 0.0
            ? 1.0
            : Math.Pow(effectiveSalinity, salinityExponent);
        // Example: A1 = 1, A2 = 0.5, A3 = 0, S^m = 1 and Cₚ = 0.2 wt % give 0.2 + 0.02 = 0.22, so
        // μ_p = 1.22·μ_w.
        double relativeMinusOne = (a1 * c + a2 * c * c + a3 * c * c * c) * salinityFactor;
        var result = Viscosity.FromCP(waterViscosity.CP * (1.0 + relativeMinusOne));
        // The result goes through the same viscosity bounds as the inputs, so a coefficient set
        // that yields an out-of-range viscosity throws instead of returning.
        ViscosityBounds.Any.Validate(result, "result");
        return result;
    }

    /// <summary>
    /// Carreau shear-rate-dependent effective viscosity:
    /// μ_eff(γ) = μ_∞ + (μ_0 − μ_∞)·[1 + (time·γ)²]^((n−1)/2).
    /// </summary>
    /// <param name="zeroShearViscosity">μ_0 (Newtonian plateau, γ → 0).</param>
    /// <param name="infiniteShearViscosity">μ_∞ (e.g. the brine-viscosity floor).</param>
    /// <param name="timeConstant">Carreau time constant (s).</param>
    /// <param name="flowBehaviorIndex">Carreau n; the exponent (flowBehaviorIndex − 1)/2 is internal.</param>
    /// <param name="shearRate">Shear rate (s⁻¹).</param>
    public static Viscosity ByCarreau1972(
        Viscosity zeroShearViscosity,
        Viscosity infiniteShearViscosity,
        double timeConstant,
        double flowBehaviorIndex,
        double shearRate)
    {
        ViscosityBounds.Any.Validate(zeroShearViscosity, nameof(zeroShearViscosity));
        ViscosityBounds.Any.Validate(infiniteShearViscosity, nameof(infiniteShearViscosity));
        PolymerBounds.CarreauTimeConstant.Validate(timeConstant, nameof(timeConstant));
        PolymerBounds.FlowBehaviorIndex.Validate(flowBehaviorIndex, nameof(flowBehaviorIndex));
        PolymerBounds.ShearRate.Validate(shearRate, nameof(shearRate));

        double mu0 = zeroShearViscosity.CP;
        double muInf = infiniteShearViscosity.CP;
        // Requiring μ_∞ ≤ μ_0 keeps the result between the two plateaus for shear-thinning n < 1.
        if (muInf > mu0)
            throw new ArgumentOutOfRangeException(
                nameof(infiniteShearViscosity),
                muInf,
                "Carreau infinite-shear viscosity must not exceed the zero-shear viscosity.");

        double viscosity;
        // With n = 1 the exponent is 0 and the bracket is 1, so the result is μ_0 whatever μ_∞ and
        // the shear rate are.
        if (flowBehaviorIndex == 1.0)
        {
            viscosity = mu0;
        }
        else
        {
            double arg = timeConstant * shearRate;
            double base_ = 1.0 + arg * arg;
            double exponent = (flowBehaviorIndex - 1.0) / 2.0;
            // Example: λ = 1 s, γ = 10 s⁻¹, n = 0.5, μ_0 = 20 cp and μ_∞ = 1 cp give 101^(−0.25) ≈
            // 0.316, so μ ≈ 1 + 19·0.316 ≈ 7.0 cp.
            viscosity = muInf + (mu0 - muInf) * Math.Pow(base_, exponent);
        }

        var result = Viscosity.FromCP(viscosity);
        ViscosityBounds.Any.Validate(result, "result");
        return result;
    }

    /// <summary>Ostwald-de Waele (power-law) apparent viscosity μ = K·γ^(n − 1) (K in cp·s^(n−1)).</summary>
    public static Viscosity ByOstwaldDeWaele(
        double consistencyIndex,
        double flowBehaviorIndex,
        double shearRate)
    {
        PolymerBounds.ConsistencyIndex.Validate(consistencyIndex, nameof(consistencyIndex));
        PolymerBounds.FlowBehaviorIndex.Validate(flowBehaviorIndex, nameof(flowBehaviorIndex));
        // A strictly positive shear rate is required because γ = 0 with n < 1 would make γ^(n − 1)
        // infinite.
        PolymerBounds.ShearRatePositive.Validate(shearRate, nameof(shearRate));

        double apparent = flowBehaviorIndex == 1.0
            ? consistencyIndex
            : consistencyIndex * Math.Pow(shearRate, flowBehaviorIndex - 1.0);

        var result = Viscosity.FromCP(apparent);
        ViscosityBounds.Any.Validate(result, "result");
        return result;
    }

    /// <summary>
    /// Arrhenius temperature propagation of a reference viscosity, μ(T) = μ_ref·exp(E/R·(1/T − 1/T_ref)).
    /// </summary>
    /// <param name="viscosityAtReference">μ_ref at reference temperature.</param>
    /// <param name="referenceTemperature">T_ref.</param>
    /// <param name="temperature">Target temperature T.</param>
    /// <param name="activationEnergy">E (J/mol). Positive E → μ decreases with T.</param>
    public static Viscosity ByArrhenius(
        Viscosity viscosityAtReference,
        Temperature referenceTemperature,
        Temperature temperature,
        double activationEnergy)
    {
        ViscosityBounds.Any.Validate(viscosityAtReference, nameof(viscosityAtReference));
        TemperatureBounds.Any.Validate(referenceTemperature, nameof(referenceTemperature));
        TemperatureBounds.Any.Validate(temperature, nameof(temperature));
        PolymerBounds.ActivationEnergy.Validate(activationEnergy, nameof(activationEnergy));

        double tRefK = referenceTemperature.DegK;
        double tK = temperature.DegK;
        // The Arrhenius factor needs absolute temperatures, since 1/T is taken directly.
        if (tRefK <= 0.0 || tK <= 0.0)
            throw new ArgumentOutOfRangeException(
                nameof(temperature),
                "Arrhenius temperatures must be on the absolute scale.");

        var result = Viscosity.FromCP(
            viscosityAtReference.CP * Math.Exp(activationEnergy / GasConstant * (1.0 / tK - 1.0 / tRefK)));
        ViscosityBounds.Any.Validate(result, "result");
        return result;
    }
}
