/*
 * Computes a friction factor from Chen's correlation, using the no-slip mixture density, viscosity
 * and velocity from the flow conditions. Every Reynolds number overload funnels into the raw
 * double version, so the 1488 field-unit factor sits in one place, and the measure-typed overloads
 * only unwrap their units first.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Friction
{
    /// <summary>
    /// Standard friction factor calculation using Chen's correlation
    /// </summary>
    public class StandardFrictionCalculator : IFrictionFactorCalculator
    {
        public StandardFrictionCalculator() { }

        public FrictionFactor Calculate(FlowConditions conditions)
        {
            double NRe = CalculateReynoldsNumber(
                conditions.NoSlipDensityLbPerFt3,
                conditions.NoSlipViscosityCP,
                conditions.MixtureVelocityFtPerS,
                conditions.DiameterFeet);
            // Roughness is rebuilt from the dimensionless value held in the conditions before
            // Chen's correlation is applied.
            return FrictionFactorCalculator.Chen(ReynoldsNumber.From(NRe), Roughness.From(conditions.RoughnessDmnl));
        }

        /// <summary>N<sub>Re</sub> = 1488 · ρ · v · d / μ</summary>
        public static ReynoldsNumber CalculateReynoldsNumber(FlowConditions conditions)
        {
            return ReynoldsNumber.From(CalculateReynoldsNumber(
                conditions.NoSlipDensityLbPerFt3,
                conditions.NoSlipViscosityCP,
                conditions.MixtureVelocityFtPerS,
                conditions.DiameterFeet));
        }

        /// <summary>N<sub>Re</sub> = 1488 · ρ · v · d / μ</summary>
        public static ReynoldsNumber CalculateReynoldsNumber(
            Density density,
            Viscosity viscosity,
            Velocity mixtureVelocity,
            Length diameter)
        {
            return ReynoldsNumber.From(CalculateReynoldsNumber(
                density.LbPerFt3,
                viscosity.CP,
                mixtureVelocity.FtPerS,
                diameter.Feet));
        }

        /// <summary>N<sub>Re</sub> = 1488 · ρ · v · d / μ</summary>
        public static double CalculateReynoldsNumber(
            double densityLbPerFt3,
            double viscosityCP,
            double mixtureVelocityFtPerS,
            double diameterFeet)
        {
            // With ρ = 62.4 lbm/ft³, v = 5 ft/s, d = 0.5 ft and μ = 1 cP this gives
            // 1488·62.4·5·0.5/1 = 232,128.
            return 1488.0 * densityLbPerFt3 * mixtureVelocityFtPerS * diameterFeet / viscosityCP;
        }
    }
}
