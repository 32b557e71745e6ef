using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Mechanical and thermal polymer degradation, implemented as explicit, opt-in screens.
/// No validated screen-end wire loss is claimed.
/// </summary>
public static class Degradation
{
    /// <summary>HPAM experimental half-life in typical oilfield brines, ≈158 °F (Sheng 2017 §3.2.4.2); ≈70 °C.</summary>
    public const double ShengTypicalBrineHalfLifeDegF = 158.0;

    /// <summary>Practical thermal ceiling for HPAM broadcast, ≈200 °F (Sheng 2017 §3.2.4.3); ≈90 °C.</summary>
    public const double ShengPracticalCeilingDegF = 200.0;

    /// <summary>
    /// Typical hydrolysis half-life anchor: five years at ≈70 °C. A conservative generic order
    /// of magnitude for salt-vulnerable polymers (e.g. polyacrylamides), deliberately not any
    /// single product's datasheet value.
    /// </summary>
    public const double TypicalHpamHalfLifeDaysAt70C = 1826.25;

    /// <summary>
    /// Remaining Newtonian increment after shear degradation,
    /// η = η_s + (η_u − η_s)·(γ_c / γ)^n. Applies only past
    /// <paramref name="criticalShearRate"/>; the undegraded viscosity is
    /// returned at or below it.
    /// </summary>
    public static Viscosity RemainingAfterShear(
        Viscosity undegradedViscosity,
        Viscosity solventViscosity,
        double shearRate,
        double criticalShearRate,
        double exponent)
    {
        ViscosityBounds.Any.Validate(undegradedViscosity, nameof(undegradedViscosity));
        ViscosityBounds.Any.Validate(solventViscosity, nameof(solventViscosity));
        PolymerBounds.ShearRate.Validate(shearRate, nameof(shearRate));
        PolymerBounds.ShearRatePositive.Validate(criticalShearRate, nameof(criticalShearRate));
        PolymerBounds.DegradationExponent.Validate(exponent, nameof(exponent));
        EnsureUndegradedAtOrAboveSolvent(undegradedViscosity, solventViscosity);

        // Shear at or below the critical rate leaves the polymer intact. Example: γ_c = 10 s⁻¹, γ
        // = 40 s⁻¹ and exponent 0.5 give (10/40)^0.5 = 0.5, so η_u = 20 cP over η_s = 1 cP leaves
        // 1 + 19·0.5 = 10.5 cP.
        double remainingFraction = shearRate <= criticalShearRate
            ? 1.0
            : Math.Pow(criticalShearRate / shearRate, exponent);
        return BlendTowardSolvent(undegradedViscosity, solventViscosity, remainingFraction);
    }

    /// <summary>
    /// Shear degradation at the equivalent in-situ shear rate of the given Darcy
    /// velocity, computed by <see cref="InSituRheology.EquivalentShearRate"/>, then
    /// passed to <see cref="RemainingAfterShear(Viscosity, Viscosity, double, double, double)"/>.
    /// </summary>
    public static Viscosity RemainingAfterConstriction(
        Viscosity undegradedViscosity,
        Viscosity solventViscosity,
        Velocity darcyVelocity,
        double permeabilityMilliDarcy,
        Porosity porosity,
        double flowBehaviorIndex,
        double criticalShearRate,
        double exponent,
        double cannellaCoefficient = InSituRheology.DefaultCannellaCoefficient)
    {
        // The shear inputs are validated inside EquivalentShearRate. The viscosity and degradation
        // inputs are validated afterwards, in RemainingAfterShear.
        double shear = InSituRheology.EquivalentShearRate(
            darcyVelocity, permeabilityMilliDarcy, porosity, flowBehaviorIndex, cannellaCoefficient);
        return RemainingAfterShear(undegradedViscosity, solventViscosity, shear, criticalShearRate, exponent);
    }

    /// <summary>
    /// HPAM stability screening guidance (Sheng 2017 §3.2.4.2–§3.2.4.3),
    /// reported as a degradation-screening verdict — not a mechanical-degradation claim.
    /// Above the practical ceiling the verdict is Fail; above the typical half-life
    /// temperature, or with a brine salinity above 5%, it is Caution; otherwise Pass.
    /// </summary>
    /// <param name="temperature">Polymer solution temperature.</param>
    /// <param name="brineSalinity">
    /// Optional salinity of the brine carrying the polymer (<see cref="Mimebex.Engineering.Core.Measures.Salinity.Percent"/>
    /// percent by weight); >5% total salinity is a CAUTION here only, not a FAIL gate.
    /// </param>
    public static ScreenVerdict HpamStability(Temperature temperature, Salinity? brineSalinity = null)
    {
        TemperatureBounds.Reservoir.Validate(temperature, nameof(temperature));
        if (brineSalinity is not null) SalinityBounds.Any.Validate(brineSalinity, nameof(brineSalinity));

        double degF = temperature.DegF;
        // Fail is tested first, so above 200 °F a high salinity still yields Fail, not Caution.
        // Exactly 200 °F is not above the ceiling and falls through to the Caution test.
        if (degF > ShengPracticalCeilingDegF) return ScreenVerdict.Fail;

        // Screening.TemperatureRow cautions only above 175 °F, so between 158 and 175 °F this
        // verdict is Caution while that row is Pass.
        bool aboveTypicalHalfLifeTemperature = degF > ShengTypicalBrineHalfLifeDegF;
        // The comparison is strict, so exactly 5% passes. A missing salinity never raises a
        // caution.
        bool highSalinity = brineSalinity is not null && brineSalinity.Percent > 5.0;
        return aboveTypicalHalfLifeTemperature || highSalinity ? ScreenVerdict.Caution : ScreenVerdict.Pass;
    }

    /// <summary>
    /// Returns <paramref name="undegradedViscosity"/> when HPAM is a reasonable fit for the
    /// given exposure (verdict Pass or Caution), or <paramref name="solventViscosity"/> when
    /// the verdict is Fail (above-practical-ceiling temperature). A CAUTION is still accepted
    /// here; no graduated decay across that range is applied.
    /// </summary>
    public static Viscosity RemainingForStability(
        Viscosity undegradedViscosity,
        Viscosity solventViscosity,
        Temperature temperature,
        Salinity? brineSalinity = null)
    {
        ViscosityBounds.Any.Validate(undegradedViscosity, nameof(undegradedViscosity));
        ViscosityBounds.Any.Validate(solventViscosity, nameof(solventViscosity));
        EnsureUndegradedAtOrAboveSolvent(undegradedViscosity, solventViscosity);

        // Temperature and salinity are validated inside HpamStability. Only Fail switches to the
        // solvent viscosity, so the result is always one endpoint or the other, never a blend.
        return HpamStability(temperature, brineSalinity) == ScreenVerdict.Fail
            ? solventViscosity
            : undegradedViscosity;
    }

    /// <summary>
    /// Remaining Newtonian increment after first-order hydrolysis scaling,
    /// η = η_s + (η_u − η_s)·0.5^(t/t½).
    /// The half-life must come from a lab study, a polymer datasheet, or the
    /// <see cref="TypicalHpamHalfLifeDaysAt70C"/> anchor — no default is baked in.
    /// </summary>
    public static Viscosity ByHalfLife(
        Viscosity undegradedViscosity,
        Viscosity solventViscosity,
        double exposureDays,
        double halfLifeDays)
    {
        ViscosityBounds.Any.Validate(undegradedViscosity, nameof(undegradedViscosity));
        ViscosityBounds.Any.Validate(solventViscosity, nameof(solventViscosity));
        PolymerBounds.ExposureDays.Validate(exposureDays, nameof(exposureDays));
        PolymerBounds.HalfLifeDays.Validate(halfLifeDays, nameof(halfLifeDays));
        EnsureUndegradedAtOrAboveSolvent(undegradedViscosity, solventViscosity);

        // Example: an exposure equal to one half-life gives 0.5, and 3652.5 days at the
        // 1826.25-day anchor (5 × 365.25) gives 0.25. Zero exposure returns the undegraded
        // viscosity.
        double remainingFraction = Math.Pow(0.5, exposureDays / halfLifeDays);
        return BlendTowardSolvent(undegradedViscosity, solventViscosity, remainingFraction);
    }

    /// <summary>
    /// This runs before any blend so that the increment η_u − η_s is never negative. With a
    /// fraction in [0, 1], the result then lies between the solvent and undegraded viscosities.
    /// </summary>
    private static void EnsureUndegradedAtOrAboveSolvent(Viscosity undegraded, Viscosity solvent)
    {
        if (undegraded.CP < solvent.CP)
        {
            throw new ArgumentOutOfRangeException(
                nameof(undegraded),
                undegraded.CP,
                "Undegraded polymer viscosity must be at or above the solvent floor.");
        }
    }

    private static Viscosity BlendTowardSolvent(Viscosity undegraded, Viscosity solvent, double remainingFraction)
    {
        // A fraction of 1 returns the undegraded viscosity, and a fraction of 0 returns the
        // solvent viscosity.
        double cP = solvent.CP + (undegraded.CP - solvent.CP) * remainingFraction;
        var result = Viscosity.FromCP(cP);
        ViscosityBounds.Any.Validate(result, "result");
        return result;
    }
}
