using System;
using Mimebex.PipeFlow.Helpers;
using Mimebex.PipeFlow.Measures;
using Mimebex.PipeFlow.Models;
using Mimebex.PVT.Measures;
using Mimebex.UnitsOfMeasure.Measures;
using Conditions;

namespace Mimebex.PipeFlow.SinglePhase
{
    public class PipeFlowCompressible
    {
        private readonly ThermoPipe _pipe;
        private readonly GasProp _gasProp;
        /// <summary>
        /// Convergence tolerance in psi passed to the iteration.
        /// </summary>
        private readonly double _error = 0.0001;

        public PipeFlowCompressible(ThermoPipe pipe, GasProp gasProp)
        {
            _pipe = pipe;
            _gasProp = gasProp;
        }

        /// <summary>
        /// This pressure drop calculation should not be used for long pipelines. 
        /// This may be used for FBHP calculation with given FTHP.
        /// </summary>
        /// <param name="inletPressure">Inlet pressure</param>
        /// <param name="Qg">Gas flow rate</param>
        /// <returns>Outlet pressure</returns>
        /// <remarks>
        /// Crane Techincal Paper 410
        /// </remarks>
        public Pressure OutletPressure(Pressure inletPressure, FlowRate Qg)
        {
            // Z and viscosity are evaluated at the mean of the fixed inlet and the current outlet
            // guess, then the outlet is recomputed; iterating this until successive values agree
            // within _error psi settles the property/pressure coupling.
            double function(double oldOutletPressure)
            {
                var meanPressure = Pressure.FromPsi((inletPressure.Psi + oldOutletPressure) / 2);
                var zFactor = _gasProp.ZFactor(meanPressure, _pipe.MidTemperature);
                var ug = _gasProp.Viscosity(meanPressure, _pipe.MidTemperature);
                var P_out = OutletPipePressureForGasFlow(
                    Qg,
                    inletPressure,
                    _pipe.Length,
                    _pipe.InnerDiameter,
                    _pipe.Angle,
                    _pipe.Roughness,
                    zFactor,
                    _pipe.MidTemperature,
                    _gasProp.SpecificGravity,
                    ug);

                return P_out.Psi;
            }

            // The first guess evaluates properties at the inlet pressure alone, i.e. as if there
            // were no drop.
            var convergencedOutletPressure = MathHelpers.Convergence(function(inletPressure.Psi), function, _error);

            return Pressure.FromPsi(convergencedOutletPressure);
        }

        /// <summary>
        /// This pressure drop calculation should be not used for long pipelines.
        /// This may be used for WHP calculation with given BHP.
        /// </summary>
        /// <param name="outletPressure">Outlet pressure</param>
        /// <param name="Qg">Gas flow rate</param>
        /// <returns>Inlet pressure</returns>
        /// <remarks>
        /// Crane Techincal Paper 410
        /// </remarks>
        public Pressure InletPressure(Pressure outletPressure, FlowRate Qg)
        {
            // function template for convergence method, with one variable
            double function(double oldInletPressure)
            {
                // Mirror of OutletPressure: the outlet stays fixed and the mean uses the current
                // inlet guess.
                var meanPressure = Pressure.FromPsi((outletPressure.Psi + oldInletPressure) / 2);
                var zFactor = _gasProp.ZFactor(meanPressure, _pipe.MidTemperature);
                var ug = _gasProp.Viscosity(meanPressure, _pipe.MidTemperature);
                var P_in = InletPipePressureForGasFlow(
                    Qg,
                    outletPressure,
                    _pipe.Length,
                    _pipe.InnerDiameter,
                    _pipe.Angle,
                    _pipe.Roughness,
                    zFactor,
                    _pipe.MidTemperature,
                    _gasProp.SpecificGravity,
                    ug);

                return P_in.Psi;
            }

            // Starts from properties taken at the outlet pressure.
            var convergencedInletPressure = MathHelpers.Convergence(function(outletPressure.Psi), function, _error);

            return Pressure.FromPsi(convergencedInletPressure);
        }

        /// <summary>
        /// Calculation of Inlet Pressure for single phase gas flow. 
        /// Uses equation based on sub-sonic Crane equation.
        /// Crane Technical paper 410 Second Printing February 1989
        /// </summary>
        /// <returns>Inlet pressure</returns>
        /// <param name="Qg">Gas flow rate</param>
        /// <param name="P_out">Outlet Pressure</param>
        /// <param name="pipeLength">Length of pipe</param>
        /// <param name="pipeID">ID of pipe</param>
        /// <param name="pipeAngle">Angle of pipe measured from horizontal plane (measurement Inlet to Outlet)</param>
        /// <param name="pipeRoughness">Pipe roughness</param>
        /// <param name="zFactor">Z factor passed in for calculation.</param>
        /// <param name="T">Temperature</param>
        /// <param name="SGgas">Gas specific gravity.</param>
        /// <param name="Ug">Gas viscosity</param>
        /// <remarks>
        /// Inputs and outputs must be in US unit for equation to be valid
        /// The method does not correct the pressure loss if the flow within the target pipe is not a
        /// steady state flow.
        /// </remarks>
        public static Pressure InletPipePressureForGasFlow(
            FlowRate Qg,
            Pressure P_out,
            Length pipeLength,
            Length pipeID,
            Angle pipeAngle,
            Roughness pipeRoughness,
            GasCompressibilityFactor zFactor,
            Temperature T,
            GasSpecificGravity SGgas,
            Viscosity Ug)
        {
            // input validation
            Condition.Requires(SGgas.Dmnl, "gasSpecificGravity").IsGreaterOrEqual(0);
            // Zero length is allowed and returns the other end's pressure unchanged in the
            // horizontal form.
            Condition.Requires(pipeLength.Feet, "pipeLength").IsGreaterOrEqual(0);
            Condition.Requires(pipeAngle.Degrees, "angle").IsInRange(-90, 90);
            Condition.Requires(T.DegF, "meanTemperature").IsGreaterThan(-459.67);
            Condition.Requires(zFactor.Dmnl, "meanZfactor").IsGreaterThan(0);
            Condition.Requires(pipeID.Inches, "pipeID").IsGreaterThan(0);
            Condition.Requires(P_out.Psi, "outletPressure").IsGreaterThan(0);
            // Rate must be strictly positive here, although the Reynolds helper accepts zero.
            Condition.Requires(Qg.MscfPerD, "rate").IsGreaterThan(0);

            // friction factor calculation
            var reynolds = ReynoldsNumberForGasFlow(Qg, SGgas, pipeID, Ug);
            var frictionFactor = PipeFlowCommon.FrictionFactor(reynolds, pipeRoughness);

            // check for friction factor value
            Condition.Requires(frictionFactor.Dmnl, "frictionFactor").IsGreaterOrEqual(0);

            // inlet pressure calculation with inclination angle
            double p_in;
            // Near-horizontal pipes take the plain friction form because the inclined form divides
            // by sin(angle) and would be 0/0 at zero slope.
            if (Math.Abs(pipeAngle.Degrees) < 1e-8)
                p_in = Math.Sqrt(Math.Pow(P_out.Psi, 2)
                    + 0.0001007 * SGgas.Dmnl * frictionFactor.Dmnl * zFactor.Dmnl * T.DegR * Qg.MscfPerD * Qg.MscfPerD * pipeLength.Feet / Math.Pow(pipeID.Inches, 5));
            else
            {
                // s is the elevation exponent; a positive angle (outlet above inlet) makes s
                // negative, so exp(s) < 1 and pressure falls going uphill. Example: SG 0.65, 1000
                // ft at 90°, Z 0.9, 600 °R gives s ≈ -0.0451.
                var s = -0.0375 * SGgas.Dmnl * Math.Sin(pipeAngle.Radians) * pipeLength.Feet / (zFactor.Dmnl * T.DegR);
                // Inverse of the outlet formula: exp(-s) undoes the elevation factor and the
                // friction term keeps the sign of (1 - exp(-s)) / sin(angle), which is positive
                // for either slope direction, so friction always raises the inlet pressure.
                p_in = Math.Sqrt(Math.Exp(-s) * Math.Pow(P_out.Psi, 2)
                    - 0.002685 * (1 - Math.Exp(-s)) * (frictionFactor.Dmnl * Math.Pow(zFactor.Dmnl * T.DegR * Qg.MscfPerD, 2))
                    / (Math.Sin(pipeAngle.Radians) * Math.Pow(pipeID.Inches, 5)));
            }

            // A large friction term on a steep downhill run can drive the radicand negative,
            // giving NaN from Math.Sqrt; the check rejects that as well as zero.
            Condition.Ensures(p_in).IsGreaterThan(0);

            return Pressure.FromPsi(p_in);
        }

        /// <summary>
        /// Calculation of outlet pressure for single phase gas flow. 
        /// Uses equation based on sub-sonic Crane equation.
        /// Crane Technical paper 410 Second Printing February 1989
        /// </summary>
        /// <param name="Qg">Gas flow rate</param>
        /// <param name="P_in">Inlet pressure</param>
        /// <param name="pipeLength">Length of pipe</param>
        /// <param name="pipeID">ID of pipe</param>
        /// <param name="pipeAngle">Inclination Angle of pipe measured from horizontal plane (measurement INLET to OUTLET end)</param>
        /// <param name="pipeRoughness">Pipe roughness</param>
        /// <param name="zFactor">Z factor passed in for calculation.</param>
        /// <param name="T">Temperature</param>
        /// <param name="SGgas">Gas Specific Gravity</param>
        /// <param name="Ug">Gas Viscosity</param>
        /// <returns>Outlet pressure</returns>
        /// <remarks>
        /// Inputs and outputs must be in US unit for equation to be valid
        /// The method does not correct the pressure loss if the flow within the target pipe is not a
        /// steady state flow.
        /// </remarks>
        public static Pressure OutletPipePressureForGasFlow(
            FlowRate Qg,
            Pressure P_in,
            Length pipeLength,
            Length pipeID,
            Angle pipeAngle,
            Roughness pipeRoughness,
            GasCompressibilityFactor zFactor,
            Temperature T,
            GasSpecificGravity SGgas,
            Viscosity Ug)
        {
            // input validation
            Condition.Requires(SGgas.Dmnl, "gasSpecificGravity").IsGreaterOrEqual(0);
            Condition.Requires(pipeLength.Feet, "pipeLength").IsGreaterOrEqual(0);
            Condition.Requires(pipeAngle.Degrees, "angle").IsInRange(-90, 90);
            Condition.Requires(T.DegF, "meanTemperature").IsGreaterThan(-459.67);
            Condition.Requires(zFactor.Dmnl, "meanZfactor").IsGreaterThan(0);
            Condition.Requires(pipeID.Inches, "pipeID").IsGreaterThan(0);
            Condition.Requires(P_in.Psi, "inletPressure").IsGreaterThan(0);
            Condition.Requires(Qg.MscfPerD, "rate").IsGreaterThan(0);

            // friction factor calculation
            var reynolds = ReynoldsNumberForGasFlow(Qg, SGgas, pipeID, Ug);
            var frictionFactor = PipeFlowCommon.FrictionFactor(reynolds, pipeRoughness);

            // check for friction factor value
            Condition.Requires(frictionFactor.Dmnl, "frictionFactor").IsGreaterOrEqual(0);


            // Outlet pressure calculation with inclination angle
            double p_out;
            // Zero slope must use this branch, since the inclined form divides by sin(angle). Here
            // friction is subtracted, so a high rate or long pipe can make the radicand negative.
            if (Math.Abs(pipeAngle.Degrees) < 1e-8)
                p_out = Math.Sqrt(Math.Pow(P_in.Psi, 2)
                    - 0.0001007 * SGgas.Dmnl * frictionFactor.Dmnl * zFactor.Dmnl * T.DegR * Qg.MscfPerD * Qg.MscfPerD * pipeLength.Feet / Math.Pow(pipeID.Inches, 5));
            else
            {
                // Same exponent as the inlet form: negative uphill, positive downhill.
                var s = -0.0375 * SGgas.Dmnl * Math.Sin(pipeAngle.Radians) * pipeLength.Feet / (zFactor.Dmnl * T.DegR);
                // (exp(s) - 1) / sin(angle) is negative for either slope, so the friction term
                // always lowers the outlet pressure; elevation scales the inlet pressure squared
                // by exp(s).
                p_out = Math.Sqrt(Math.Exp(s) * Math.Pow(P_in.Psi, 2)
                    + 0.002685 * (Math.Exp(s) - 1) * (frictionFactor.Dmnl * Math.Pow(zFactor.Dmnl * (459.67 + T.DegF) * Qg.MscfPerD, 2))
                    / (Math.Sin(pipeAngle.Radians) * Math.Pow(pipeID.Inches, 5)));
            }

            // Fails when the pipe cannot pass the rate from this inlet pressure, which shows up as
            // NaN or a non-positive result.
            Condition.Ensures(p_out).IsGreaterThan(0);

            return Pressure.FromPsi(p_out);
        }

        /// <summary>
        /// Calculate GAS Reynolds number
        /// </summary>
        /// <param name="Qg">Volumetric flow rate of gas</param>
        /// <param name="SGgas">Specific gravity of gas (Air =1)</param>
        /// <param name="pipeID">Internal diameter of pipe</param>
        /// <param name="Ug">Viscosity of gas</param>
        /// <returns>Gas Reynolds number</returns>
        /// <remarks>
        /// Inputs and outputs must be in US unit for equation to be valid
        /// This method (function) does not return generic reynolds number, it returns reynolds number of gas flow inside pipes!
        /// </remarks>
        public static ReynoldsNumber ReynoldsNumberForGasFlow(FlowRate Qg, GasSpecificGravity SGgas, Length pipeID, Viscosity Ug)
        {
            // UNIT in US.

            // input validation
            Condition.Requires(Qg.MscfPerD, "Qg").IsGreaterOrEqual(0);
            // SG must be positive here, so the zero SG the pressure methods admit still fails at
            // this point.
            Condition.Requires(SGgas.Dmnl, "SGgas").IsGreaterThan(0);
            Condition.Requires(pipeID.Inches, "pipeID").IsGreaterThan(0);
            Condition.Requires(Ug.CP, "Ug").IsGreaterThan(0);

            // Field-unit gas Reynolds number, with rate in Mscf/D and diameter in inches. Example:
            // 1000 Mscf/D, SG 0.65, 2 in, 0.015 cP gives about 435,000.
            var re = 20.09 * Qg.MscfPerD * SGgas.Dmnl / (pipeID.Inches * Ug.CP);

            Condition.Ensures(re).IsGreaterOrEqual(0);

            return ReynoldsNumber.From(re);
        }
    }
}
