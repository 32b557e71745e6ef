using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// In-situ flow of a polymer solution through rock: Darcy velocity to equivalent
/// shear rate, apparent viscosity, Deborah number, and the Bird elastic
/// viscosity increment.
/// </summary>
public static class InSituRheology
{
    /// <summary>Default Cannella shear-rate multiplier.</summary>
    public const double DefaultCannellaCoefficient = 6.0;

    /// <summary>Default Bird thickening time constant.</summary>
    public const double DefaultThickeningTimeConstant = 0.01;

    /// <summary>Default Bird thickening index.</summary>
    public const double DefaultThickeningIndex = 2.3;

    /// <summary>1 mD in square meters.</summary>
    public const double MilliDarcyToSquareMeters = 9.869233e-16;

    /// <summary>Converts a Darcy velocity reported in ft/d to a <see cref="Velocity"/>.</summary>
    public static Velocity DarcyVelocityFromFtPerDay(double feetPerDay)
    {
        const double FeetToMeters = 0.3048;
        const double DayToSeconds = 24.0 * 60.0 * 60.0;

        // The ft/d range is checked before conversion so the error reports the caller's unit. The
        // converted result is then also held to the Darcy-velocity bounds.
        if (!double.IsFinite(feetPerDay) || feetPerDay < 0.0 || feetPerDay > 1e6)
        {
            throw new ArgumentOutOfRangeException(
                nameof(feetPerDay),
                feetPerDay,
                "Darcy velocity in ft/d must be finite and in [0, 1e6].");
        }

        // Example: 1 ft/d = 0.3048 / 86,400 ≈ 3.528e-6 m/s.
        var velocity = Velocity.FromMPerS(feetPerDay * FeetToMeters / DayToSeconds);
        PolymerBounds.DarcyVelocity.Validate(velocity, nameof(velocity));
        return velocity;
    }

    /// <summary>
    /// Equivalent shear rate for tube flow through porous media,
    /// γ = cC·((3n + 1)/(4n))·v_D/√(k φ),
    /// with permeability in mD and v_D the Darcy velocity.
    /// </summary>
    public static double EquivalentShearRate(
        Velocity darcyVelocity,
        double permeabilityMilliDarcy,
        Porosity porosity,
        double flowBehaviorIndex,
        double cannellaCoefficient = DefaultCannellaCoefficient)
    {
        PolymerBounds.DarcyVelocity.Validate(darcyVelocity, nameof(darcyVelocity));
        PermeabilityBounds.Positive.Validate(permeabilityMilliDarcy, nameof(permeabilityMilliDarcy));
        PorosityBounds.Positive.Validate(porosity.Fraction, nameof(porosity) + ".Fraction");
        PolymerBounds.FlowBehaviorIndex.Validate(flowBehaviorIndex, nameof(flowBehaviorIndex));
        PolymerBounds.CannellaCoefficient.Validate(cannellaCoefficient, nameof(cannellaCoefficient));

        // mD is converted to m² so that m/s over √(m²) comes out in 1/s. Porosity enters as a
        // fraction, not a percent.
        double permeabilitySquareMeters = permeabilityMilliDarcy * MilliDarcyToSquareMeters;
        // Example: n = 0.5 gives 2.5 / 2 = 1.25, and n = 1 gives exactly 1.
        double geometry = (3.0 * flowBehaviorIndex + 1.0) / (4.0 * flowBehaviorIndex);
        // Example: v_D = 3.528e-6 m/s (1 ft/d), k = 100 mD, φ = 0.2, n = 0.5 and cC = 6 give
        // √(9.869e-14 · 0.2) ≈ 1.405e-7 m, so γ ≈ 6 · 1.25 · 25.1 ≈ 188 s⁻¹.
        double shear = cannellaCoefficient * geometry * darcyVelocity.MPerS
            / Math.Sqrt(permeabilitySquareMeters * porosity.Fraction);
        PolymerBounds.ShearRate.Validate(shear, "gamma");
        return shear;
    }

    /// <summary>
    /// Apparent Ostwald/De Waele viscosity at the equivalent shear rate for the
    /// given consistency <paramref name="consistencyIndex"/> (mPa·s·s^(n−1))
    /// and <paramref name="flowBehaviorIndex"/>. With n = 1 the viscosity is
    /// the Newtonian constant regardless of the shear rate.
    /// </summary>
    public static Viscosity ApparentViscosity(
        double consistencyIndex,
        double flowBehaviorIndex,
        Velocity darcyVelocity,
        double permeabilityMilliDarcy,
        Porosity porosity,
        double cannellaCoefficient = DefaultCannellaCoefficient)
    {
        // This requires a positive velocity, a stricter check than EquivalentShearRate applies.
        // With n below 1, the power law K·γ^(n−1) has no finite value at zero shear.
        PolymerBounds.DarcyVelocityPositive.Validate(darcyVelocity, nameof(darcyVelocity));
        double shear = EquivalentShearRate(
            darcyVelocity, permeabilityMilliDarcy, porosity, flowBehaviorIndex, cannellaCoefficient);
        if (shear <= 0.0)
        {
            // With n = 1, K·γ^(n−1) does not depend on γ, so evaluating at γ = 1 returns the
            // Newtonian K. Any other index cannot be evaluated at zero shear.
            if (flowBehaviorIndex == 1.0)
            {
                return BulkRheology.ByOstwaldDeWaele(consistencyIndex, flowBehaviorIndex, 1.0);
            }

            throw new ArgumentOutOfRangeException(
                nameof(darcyVelocity),
                "Apparent viscosity of a shear-thinning fluid needs a positive equivalent shear rate.");
        }

        return BulkRheology.ByOstwaldDeWaele(consistencyIndex, flowBehaviorIndex, shear);
    }

    /// <summary>
    /// Deborah number, De = t_relax · γ_eq, where γ_eq is the equivalent shear
    /// rate from <see cref="EquivalentShearRate"/> and t_relax is the
    /// relaxation time.
    /// </summary>
    public static double DeborahNumber(double relaxationTime, double equivalentShearRate)
    {
        PolymerBounds.RelaxationTime.Validate(relaxationTime, nameof(relaxationTime));
        PolymerBounds.ShearRate.Validate(equivalentShearRate, nameof(equivalentShearRate));

        // Example: t_relax = 0.5 s at γ_eq = 188 s⁻¹ gives De = 94.
        double deborah = relaxationTime * equivalentShearRate;
        PolymerBounds.DeborahNumber.Validate(deborah, "deborah");
        return deborah;
    }

    /// <summary>
    /// Deborah number from the same Darcy velocity / permeability / porosity /
    /// flow-behavior inputs as <see cref="EquivalentShearRate"/>.
    /// </summary>
    public static double DeborahNumber(
        Velocity darcyVelocity,
        double permeabilityMilliDarcy,
        Porosity porosity,
        double flowBehaviorIndex,
        double relaxationTime,
        double cannellaCoefficient = DefaultCannellaCoefficient)
    {
        double shear = EquivalentShearRate(
            darcyVelocity, permeabilityMilliDarcy, porosity, flowBehaviorIndex, cannellaCoefficient);
        return DeborahNumber(relaxationTime, shear);
    }

    /// <summary>
    /// Characteristic Deborah number of the Bird model, 1 / t_c, where t_c is
    /// the thickening time constant.
    /// </summary>
    public static double CharacteristicOnsetDeborahNumber(double thickeningTimeConstant = DefaultThickeningTimeConstant)
    {
        PolymerBounds.ThickeningTimeConstant.Validate(thickeningTimeConstant, nameof(thickeningTimeConstant));
        // Example: the default t_c = 0.01 gives 100.
        return 1.0 / thickeningTimeConstant;
    }

    /// <summary>
    /// Equivalent shear rate at a Deborah-number onset, γ = De_onset / t_relax.
    /// Below the returned rate the elastic viscosity increment is inactive for
    /// the given onset Deborah number.
    /// </summary>
    public static double OnsetEquivalentShearRate(
        double relaxationTime,
        double onsetDeborahNumber)
    {
        PolymerBounds.RelaxationTimePositive.Validate(relaxationTime, nameof(relaxationTime));
        PolymerBounds.DeborahNumber.Validate(onsetDeborahNumber, nameof(onsetDeborahNumber));

        // Example: an onset De of 100 with t_relax = 0.5 s gives 200 s⁻¹. Unlike DeborahNumber,
        // this requires a positive relaxation time, because it divides by it.
        double shear = onsetDeborahNumber / relaxationTime;
        PolymerBounds.ShearRate.Validate(shear, "gamma");
        return shear;
    }

    /// <summary>
    /// Darcy velocity at which EquivalentShearRate equals the onset shear rate
    /// for the supplied geometry and relaxation time, by inverting
    /// γ = cC·((3n+1)/(4n))·v_D/√(k φ).
    /// </summary>
    public static Velocity OnsetDarcyVelocity(
        double relaxationTime,
        double onsetDeborahNumber,
        double permeabilityMilliDarcy,
        Porosity porosity,
        double flowBehaviorIndex,
        double cannellaCoefficient = DefaultCannellaCoefficient)
    {
        PolymerBounds.RelaxationTimePositive.Validate(relaxationTime, nameof(relaxationTime));
        PolymerBounds.DeborahNumber.Validate(onsetDeborahNumber, nameof(onsetDeborahNumber));
        PermeabilityBounds.Positive.Validate(permeabilityMilliDarcy, nameof(permeabilityMilliDarcy));
        PorosityBounds.Positive.Validate(porosity.Fraction, nameof(porosity) + ".Fraction");
        PolymerBounds.FlowBehaviorIndex.Validate(flowBehaviorIndex, nameof(flowBehaviorIndex));
        PolymerBounds.CannellaCoefficient.Validate(cannellaCoefficient, nameof(cannellaCoefficient));

        double shearOnset = OnsetEquivalentShearRate(relaxationTime, onsetDeborahNumber);
        double permeabilitySquareMeters = permeabilityMilliDarcy * MilliDarcyToSquareMeters;
        double geometry = (3.0 * flowBehaviorIndex + 1.0) / (4.0 * flowBehaviorIndex);
        // This is EquivalentShearRate solved for v_D. The geometry term and the unit conversion
        // must stay identical to that method, or this velocity will not reproduce the onset shear
        // rate.
        var darcy = Velocity.FromMPerS(
            shearOnset * Math.Sqrt(permeabilitySquareMeters * porosity.Fraction)
            / (cannellaCoefficient * geometry));
        PolymerBounds.DarcyVelocity.Validate(darcy, "velocity");
        return darcy;
    }

    /// <summary>
    /// Bird elastic viscosity increment,
    /// η = η_max · [1 − exp(−(t_c·De)^(Q−1))] for De above
    /// <paramref name="onsetDeborahNumber"/>; zero at or below it. When the
    /// exponent is not finite or exceeds 700, η_max is returned.
    /// </summary>
    /// <param name="onsetDeborahNumber">De at which the increment begins.</param>
    public static Viscosity ElasticIncrement(
        Viscosity maximumElongationalViscosity,
        double deborahNumber,
        double thickeningTimeConstant = DefaultThickeningTimeConstant,
        double thickeningIndex = DefaultThickeningIndex,
        double onsetDeborahNumber = 0.0)
    {
        PolymerBounds.MaximumElongationalViscosity.Validate(maximumElongationalViscosity, nameof(maximumElongationalViscosity));
        PolymerBounds.DeborahNumber.Validate(deborahNumber, nameof(deborahNumber));
        PolymerBounds.ThickeningTimeConstant.Validate(thickeningTimeConstant, nameof(thickeningTimeConstant));
        PolymerBounds.ThickeningIndex.Validate(thickeningIndex, nameof(thickeningIndex));
        PolymerBounds.DeborahNumber.Validate(onsetDeborahNumber, nameof(onsetDeborahNumber));

        // The 1e-12 margin gives zero increment when De equals the onset up to rounding. With the
        // default onset of 0, any positive De gets an increment.
        if (maximumElongationalViscosity.CP <= 0.0 || deborahNumber <= onsetDeborahNumber + 1e-12)
            return Viscosity.FromCP(0.0);

        // Example: t_c = 0.01, De = 100 and Q = 2.3 give 1^1.3 = 1 and a bracket of 1 − e⁻¹ ≈
        // 0.632, so η_max = 50 cP adds ≈ 31.6 cP.
        double exponential = Math.Pow(thickeningTimeConstant * deborahNumber, thickeningIndex - 1.0);
        // Past 700, exp(−x) is below 1e-304 and the bracket equals 1 in double precision, so η_max
        // is returned directly. This branch also covers an infinite power.
        if (!double.IsFinite(exponential) || exponential > 700.0)
            return maximumElongationalViscosity;

        double bracket = 1.0 - Math.Exp(-exponential);
        return Viscosity.FromCP(maximumElongationalViscosity.CP * bracket);
    }

    /// <summary>
    /// In-situ apparent viscosity of a polymer solution: the
    /// Ostwald/De Waele viscosity at the equivalent shear rate, plus — where
    /// the Deborah number exceeds the onset — the Bird elastic increment bounded
    /// by the maximum elongational viscosity.
    /// </summary>
    /// <param name="relaxationTime">Relaxation time t_relax.</param>
    /// <param name="maximumElongationalViscosity">Maximum elongational viscosity η_max.</param>
    public static Viscosity ApparentViscosityWithThickening(
        double consistencyIndex,
        double flowBehaviorIndex,
        Velocity darcyVelocity,
        double permeabilityMilliDarcy,
        Porosity porosity,
        double relaxationTime,
        Viscosity maximumElongationalViscosity,
        double cannellaCoefficient = DefaultCannellaCoefficient,
        double thickeningTimeConstant = DefaultThickeningTimeConstant,
        double thickeningIndex = DefaultThickeningIndex,
        double onsetDeborahNumber = 0.0)
    {
        // The baseline is computed first, so its positive-velocity check throws before the Deborah
        // path runs. Both calls derive the same shear rate from the same inputs.
        var baseline = ApparentViscosity(
            consistencyIndex, flowBehaviorIndex, darcyVelocity,
            permeabilityMilliDarcy, porosity, cannellaCoefficient);
        double deborah = DeborahNumber(
            darcyVelocity, permeabilityMilliDarcy, porosity,
            flowBehaviorIndex, relaxationTime, cannellaCoefficient);
        return AddElastic(
            baseline, maximumElongationalViscosity, deborah,
            thickeningTimeConstant, thickeningIndex, onsetDeborahNumber);
    }

    /// <summary>
    /// Carreau (1972) baseline variant: the interpolation between zero- and
    /// infinite-shear viscosities at the equivalent shear rate, plus the gated
    /// Bird increment.
    /// </summary>
    public static Viscosity ApparentViscosityWithThickening(
        Viscosity zeroShearViscosity,
        Viscosity infiniteShearViscosity,
        double carreauTimeConstant,
        double flowBehaviorIndex,
        Velocity darcyVelocity,
        double permeabilityMilliDarcy,
        Porosity porosity,
        double relaxationTime,
        Viscosity maximumElongationalViscosity,
        double cannellaCoefficient = DefaultCannellaCoefficient,
        double thickeningTimeConstant = DefaultThickeningTimeConstant,
        double thickeningIndex = DefaultThickeningIndex,
        double onsetDeborahNumber = 0.0)
    {
        // The shear rate is computed once and shared by the Carreau baseline and the Deborah
        // number. Unlike the power-law overload, this one has no positive-velocity check.
        double shear = EquivalentShearRate(
            darcyVelocity, permeabilityMilliDarcy, porosity, flowBehaviorIndex, cannellaCoefficient);
        var baseline = BulkRheology.ByCarreau1972(
            zeroShearViscosity, infiniteShearViscosity, carreauTimeConstant, flowBehaviorIndex, shear);
        double deborah = DeborahNumber(relaxationTime, shear);
        return AddElastic(
            baseline, maximumElongationalViscosity, deborah,
            thickeningTimeConstant, thickeningIndex, onsetDeborahNumber);
    }

    private static Viscosity AddElastic(
        Viscosity baseline,
        Viscosity maximumElongationalViscosity,
        double deborahNumber,
        double thickeningTimeConstant,
        double thickeningIndex,
        double onsetDeborahNumber)
    {
        var increment = ElasticIncrement(maximumElongationalViscosity, deborahNumber, thickeningTimeConstant, thickeningIndex, onsetDeborahNumber);
        // A zero increment returns the baseline unchanged and skips re-validation. Only a real sum
        // is checked against the viscosity bounds.
        if (increment.CP <= 0.0)
            return baseline;

        var total = Viscosity.FromCP(baseline.CP + increment.CP);
        ViscosityBounds.Any.Validate(total, "result");
        return total;
    }
}
