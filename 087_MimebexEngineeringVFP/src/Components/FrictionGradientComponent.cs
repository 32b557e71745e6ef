using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Friction;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Components
{
    /// <summary>
    /// Calculates the friction gradient component using standard friction factor
    /// </summary>
    public class FrictionGradientComponent : IPressureGradientComponent
    {
        private const double GravitationalConstant = 32.174; // lbm-ft/(lbf-s^2)

        public FrictionGradientComponent() { }

        /// <summary>
        /// Always uses the no-slip Chen factor, never a correlation-specific one, with no-slip
        /// density and mixture velocity throughout.
        /// </summary>
        public PressureGradient Calculate(FlowConditions conditions)
        {
            StandardFrictionCalculator calculator = new StandardFrictionCalculator();
            // gc = 32.174 and 144 convert lbf/ft² per ft to psi/ft. For example, f = 0.005, ρn =
            // 50, vm = 5 and d = 0.25 give about 0.0108 psi/ft.
            FrictionFactor frictionFactor = calculator.Calculate(conditions);
            // ΔP/Δx = 2·f·ρn·vm²/(gc·d), no-slip density and mixture velocity.
            return PressureGradient.FromPsiPerFt(2.0 * frictionFactor.Dmnl * conditions.NoSlipDensityLbPerFt3 *
                conditions.MixtureVelocityFtPerS * conditions.MixtureVelocityFtPerS /
                (GravitationalConstant * conditions.DiameterFeet * 144.0));
        }

        /// <summary>
        /// Fanning friction gradient for the given friction factor, density, velocity and diameter
        /// </summary>
        public static PressureGradient Calculate(FrictionFactor frictionFactor,
            Density density,
            Velocity velocity,
            Length diameter)
        {
            // Friction gradient based on velocity - commonly called "Fanning equation"
            return PressureGradient.FromPsiPerFt(
                2.0 * frictionFactor.Dmnl * density.LbPerFt3 * velocity.FtPerS * velocity.FtPerS /
                (GravitationalConstant * diameter.Feet * 144.0));
        }
    }

    /// <summary>
    /// Calculates the potential energy (elevation) gradient component
    /// </summary>
    public class PotentialEnergyGradientComponent : IPressureGradientComponent
    {
        public PotentialEnergyGradientComponent() { }

        /// <summary>
        /// Uses the in-situ (slip) density, unlike the friction component, which uses the no-slip
        /// density.
        /// </summary>
        public PressureGradient Calculate(FlowConditions conditions)
        {
            // Degrees are converted to radians. At 90° the full ρ/144 applies, at 0° the result is
            // zero, and a negative angle gives a negative gradient.
            double sinIncl = Math.Sin(Math.PI / 180.0 * conditions.AngleDegrees);
            // dp/dx = ρ_in-situ·sin(angle)/144.
            return PressureGradient.FromPsiPerFt(CalculatePsiPerFt(conditions.InSituDensityLbPerFt3, sinIncl));
        }

        /// <summary>
        /// Elevation gradient for the given density and pipe angle
        /// </summary>
        public static PressureGradient Calculate(Density density, Angle angle)
        {
            double sinIncl = Math.Sin(Math.PI / 180.0 * angle.Degrees);
            return PressureGradient.FromPsiPerFt(CalculatePsiPerFt(density.LbPerFt3, sinIncl));
        }

        /// <summary>
        /// Elevation gradient in psi/ft: ρ·sin(angle)/144.
        /// </summary>
        public static double CalculatePsiPerFt(double densityLbPerFt3, double sinAngle)
        {
            // For example, water at 62.4 lbm/ft³ in a vertical pipe (sin = 1) gives about 0.433
            // psi/ft.
            return densityLbPerFt3 * sinAngle / 144.0;
        }
    }
}
