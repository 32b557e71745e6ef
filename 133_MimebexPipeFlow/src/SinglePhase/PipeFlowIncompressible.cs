using System;
using Mimebex.PipeFlow.Helpers;
using Mimebex.PipeFlow.Measures;
using Mimebex.PipeFlow.Models;
using Mimebex.UnitsOfMeasure.Measures;
using Conditions;

namespace Mimebex.PipeFlow.SinglePhase
{
    public class PipeFlowIncompressible
    {
        private readonly Pipe _pipe;
        private readonly LiquidProp _liquidProp;

        public PipeFlowIncompressible(Pipe pipe, LiquidProp liquidProp)
        {
            _pipe = pipe;
            _liquidProp = liquidProp;
        }

        public Pressure OutletPressure(Pressure inletPressure, FlowRate Ql)
        {
            var Ul = _liquidProp.Viscosity;
            var Rho_l = _liquidProp.Density;
            var pipeID = _pipe.InnerDiameter;
            var pipeRoughness = _pipe.Roughness;
            var pipeLength = _pipe.Length;
            var pipeAngle = _pipe.Angle;
            var inPressure = inletPressure;
            var dp_f = FrictionalPressureDrop(Ql, Ul, Rho_l, pipeID, pipeRoughness, pipeLength);
            var dp_pe = PotentialEnergyPressureDrop(Rho_l, pipeLength, pipeAngle);

            var dp_tot = dp_f.Psi + dp_pe.Psi;
            // Drop is friction plus elevation; the elevation term is negative for downhill pipe
            // and can raise the outlet above the inlet.
            var p_out = inPressure.Psi - dp_tot;

            // Rejects rates or rises whose drop exceeds the available inlet pressure.
            Condition.Ensures(p_out).IsGreaterOrEqual(0);

            return Pressure.FromPsi(p_out);
        }

        public Pressure InletPressure(Pressure outletPressure, FlowRate Ql)
        {
            var Ul = _liquidProp.Viscosity;
            var Rho_l = _liquidProp.Density;
            var pipeID = _pipe.InnerDiameter;
            var pipeRoughness = _pipe.Roughness;
            var pipeLength = _pipe.Length;
            var pipeAngle = _pipe.Angle;
            var outPressure = outletPressure;
            var dp_f = FrictionalPressureDrop(Ql, Ul, Rho_l, pipeID, pipeRoughness, pipeLength);
            var dp_pe = PotentialEnergyPressureDrop(Rho_l, pipeLength, pipeAngle);

            var dp_tot = dp_f.Psi + dp_pe.Psi;
            // Adds back the same friction and elevation drop as the outlet calculation, so the two
            // methods invert each other exactly with no iteration, because liquid properties do
            // not depend on pressure here.
            var p = dp_tot + outPressure.Psi;

            Condition.Ensures(p).IsGreaterOrEqual(0);

            return Pressure.FromPsi(p);
        }

        /// <summary>
        /// Pressure drops via fanning equation for liquid flow
        /// </summary>
        /// <param name="frictionFactor">Friction factor (Fanning friction factor)</param>
        /// <param name="density">Fluid density</param>
        /// <param name="velocity">Fluid velocity</param>
        /// <param name="diameter">pipe diameter</param>
        /// <param name="length">pipe length</param>
        /// <returns>Pressure drops (Psi)</returns>
        private static Pressure FanningFrictionalPressureDrop(FrictionFactor frictionFactor, Density density, Velocity velocity, Length diameter, Length length)
        {
            // input validation
            Condition.Requires(frictionFactor.Dmnl, "frictionFactor").IsGreaterOrEqual(0);
            Condition.Requires(density.LbPerFt3, "density").IsGreaterOrEqual(0);
            Condition.Requires(velocity.FtPerS, "velocity").IsGreaterOrEqual(0);
            Condition.Requires(length.Feet, "length").IsGreaterOrEqual(0);
            Condition.Requires(diameter.Inches, "diameter").IsGreaterThan(0);

            var g = Acceleration.Gravity.FtPerS2;

            // Fanning form 2·f·ρ·v²·L/(g·D) in lbf/ft², with D converted from inches to feet
            // and /144 giving psi. Example: f 0.02, 62.4 lb/ft³, 5 ft/s, 1000 ft, 6 in gives about
            // 26.9 psi.
            var dp = 2 * frictionFactor.Dmnl * density.LbPerFt3
                * Math.Pow(velocity.FtPerS, 2) * length.Feet
                / (g * (diameter.Inches / 12)) / 144;

            Condition.Ensures(dp).IsGreaterOrEqual(0);
            return Pressure.FromPsi(dp);
        }

        /// <summary>
        /// Frictional pressure drops for liquid 
        /// </summary>
        /// <param name="Ql">Volumetric flow rate of liquid</param>
        /// <param name="Ul">Viscosity of liquid</param>
        /// <param name="Rho_l">density of liquid</param>
        /// <param name="pipeID">Internal diameter of pipe</param>
        /// <param name="pipeRoughness">Pipe roughness</param>
        /// <param name="pipeLength">Length of Pipe</param>
        /// <returns>Pressure drop (Psi)</returns>
        /// <remarks>
        /// This equation (UNIT is US unit),
        /// L = Pipe length in feet
        /// g = acceleration of gravity (32.17 ft/s²)
        /// f = Fanning friction factor
        /// Rho_l = Liquid density (lb/ft³)
        /// Ql = Liquid volumetric flow rate (BBL/D)
        /// pipeID = Internal diameter of pipe (inch)
        /// </remarks>
        public static Pressure FrictionalPressureDrop(FlowRate Ql, Viscosity Ul, Density Rho_l, Length pipeID, Roughness pipeRoughness, Length pipeLength)
        {
            // calculation
            var reynolds = ReynoldsNumberForLiquidFlow(Ql, Rho_l, pipeID, Ul);
            var frictionFactor = PipeFlowCommon.FrictionFactor(reynolds, pipeRoughness);
            var velocity = PipeFlowCommon.LiquidFlowVelocity(Ql, pipeID);
            var dp_f = FanningFrictionalPressureDrop(frictionFactor, Rho_l, velocity, pipeID, pipeLength);

            Condition.Ensures(dp_f.Psi).IsGreaterOrEqual(0);

            return dp_f;
        }

        /// <summary>
        /// Potential energy pressure drops for liquid 
        /// Almost same as static head
        /// </summary>
        /// <param name="Rho_l">Liquid density</param>
        /// <param name="pipeLength">Length of pipe</param>
        /// <param name="pipeAngle">Angle of pipe</param>
        /// <returns>Pressure drop (Psi)</returns>
        /// <remarks>
        /// This calculates the potential energy (ft lbf lbm-1)
        /// and converts that to psi. 
        /// </remarks>
        public static Pressure PotentialEnergyPressureDrop(Density Rho_l, Length pipeLength, Angle pipeAngle)
        {
            // input validation
            Condition.Requires(Rho_l.LbPerFt3, "Rho_l").IsGreaterOrEqual(0);
            Condition.Requires(pipeLength.Feet, "pipeLength").IsGreaterOrEqual(0);
            // Limited to ±90° so that sin never exceeds a fully vertical run.
            Condition.Requires(pipeAngle.Degrees, "pipeAngle").IsInRange(-90, 90);

            var pipeAngleInRadians = pipeAngle.Degrees / 180.0 * Math.PI;
            // Hydrostatic head ρ·L·sin(angle) in lbf/ft², divided by 144 for psi; 1000 ft vertical
            // of 62.4 lb/ft³ gives about 433 psi. A negative angle gives a negative drop, i.e. a
            // pressure gain.
            var dp_pe = 1.0 / 144 * Rho_l.LbPerFt3 * pipeLength.Feet * Math.Sin(pipeAngleInRadians);

            return Pressure.FromPsi(dp_pe); //convert lbf/ft² to psi
        }

        /// <summary>
        /// Calculate liquid Reynolds number
        /// </summary>
        /// <param name="Ql">Volumetric flow rate of liquid</param>
        /// <param name="Rho_l">Density of liquid</param>
        /// <param name="pipeID">Internal diameter of pipe</param>
        /// <param name="Ul">Viscosity of liquid</param>
        /// <returns>Liquid Reynolds number</returns>
        /// <remarks>
        /// This method (function) does not return generic reynolds number, it returns reynolds number of liquid flow inside
        /// pipes! Inputs and outputs must be in US unit for equation to be valid
        /// </remarks>
        public static ReynoldsNumber ReynoldsNumberForLiquidFlow(FlowRate Ql, Density Rho_l, Length pipeID, Viscosity Ul)
        {
            // input validation
            Condition.Requires(Ql.BblPerD, "Ql").IsGreaterOrEqual(0);
            Condition.Requires(Rho_l.LbPerFt3, "Rho_l").IsGreaterThan(0);
            Condition.Requires(pipeID.Inches, "pipeID").IsGreaterThan(0);
            Condition.Requires(Ul.CP, "Ul").IsGreaterThan(0);

            // Field-unit liquid Reynolds number, with rate in bbl/D and diameter in inches.
            // Example: 1000 bbl/D, 62.4 lb/ft³, 2 in, 1 cP gives about 46,200.
            var re = 1.48 * Ql.BblPerD * Rho_l.LbPerFt3 / (pipeID.Inches * Ul.CP);

            Condition.Ensures(re).IsGreaterOrEqual(0);

            return ReynoldsNumber.From(re);
        }
    }
}
