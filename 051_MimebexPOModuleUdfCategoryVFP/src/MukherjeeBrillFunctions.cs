/*
 * Exposes the Mukherjee-Brill multiphase pipe-flow model as three spreadsheet functions: a point
 * pressure gradient, an inlet pressure from a known outlet pressure, and an outlet pressure from a
 * known inlet pressure. Each call converts its doubles into typed measures, builds a Pipe and a
 * fluid provider, and hands them to a MukherjeeBrillPipeFlowModel. It then returns the result as a
 * plain double. The gradient function uses a provider fed with fixed in-situ properties. The two
 * end-pressure functions use a provider fed with gas gravity, temperature and liquid properties
 * only. Nothing is shared between calls.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.MultiPhase;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Engineering.VFP.Providers;

// ReSharper disable InconsistentNaming

namespace Mimebex.PO.Module.Udf.Category.VFP
{
    /// <summary>
    /// A stateless container whose methods are bound to spreadsheet names through their ExcelUDF
    /// attributes. It has the same argument layout as the Hasan-Kabir functions, with only the
    /// model type differing.
    /// </summary>
    public static class MukherjeeBrillFunctions
    {
        /// <summary>
        /// Returns the gradient at the single pressure P. Because the provider below is given fixed
        /// property values, the caller must evaluate density, viscosity, volume factors, tension
        /// and Rs at that pressure beforehand.
        /// </summary>
        [ExcelUDF(
            UnicodeName = "PO.VFP.MukherjeeBrill.dPdL",
            Description = "Calculates pressure gradient using Mukherjee-Brill (1985) correlation, [psi/ft]. For inclined wells, improvement over Beggs-Brill.")]
        public static double MukherjeeBrillGrad(
            [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
            [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas rate, [mmscf/d].")] double Qg,
            [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [psi].")] double P,
            [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density at in-situ conditions, [lb/ft3].")] double Rho_l,
            [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity at in-situ conditions, [cP].")] double Ul,
            [ExcelUDFParameter(UnicodeName = "Bl", Description = "Liquid formation volume factor, [bbl/STB].")] double Bl,
            [ExcelUDFParameter(UnicodeName = "Rho_g", Description = "Gas density at in-situ conditions, [lb/ft3].")] double Rho_g,
            [ExcelUDFParameter(UnicodeName = "Ug", Description = "Gas viscosity at in-situ conditions, [cP].")] double Ug,
            [ExcelUDFParameter(UnicodeName = "Bg", Description = "Gas formation volume factor, [rcf/scf].")] double Bg,
            [ExcelUDFParameter(UnicodeName = "IFT_gl", Description = "Liquid-gas interfacial (surface) tension, [dyne/cm].")] double IFTgl,
            [ExcelUDFParameter(UnicodeName = "Rs", Description = "Solution gas-oil ratio, [SCF/STB].")] double Rs,
            [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double pipeID,
            [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")] double pipeRoughness,
            [ExcelUDFParameter(UnicodeName = "pipe_angle", Description = "Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega].")] double pipeAngle)
        {
            // The pipe length is fixed at 100 ft since the function has no length argument.
            // Diameter is read in inches, angle in degrees, and roughness as a dimensionless
            // ratio.
            var pipe = new Pipe(Length.FromFeet(100), Angle.FromDegrees(pipeAngle), Roughness.From(pipeRoughness), Length.FromInches(pipeID));
            // Same eight-property layout as in the Hasan-Kabir gradient. Named arguments guard
            // same-typed pairs, such as the two densities and the two viscosities, against being
            // swapped silently.
            var fluid = new DirectFluidProvider(
                gasDensity: Density.FromLbPerFt3(Rho_g),
                gasViscosity: Viscosity.FromCP(Ug),
                liquidDensity: Density.FromLbPerFt3(Rho_l),
                liquidViscosity: Viscosity.FromCP(Ul),
                surfaceTension: InterfacialTension.FromDynesPerCm(IFTgl),
                oilFVF: VolumeFactor.FromBblPerStb(Bl),
                gasFVF: VolumeFactor.FromRcfPerScf(Bg),
                solutionGOR: SolutionRelation.FromScfPerStb(Rs));

            // Constructed per call; swapping this type for another model class is the only
            // difference from the Hasan-Kabir gradient function.
            var flowModel = new MukherjeeBrillPipeFlowModel(pipe, fluid);

            // Qg is read in mmscf/d, so an entry of 0.5 is half a million standard cubic feet per
            // day. Ql is read in bbl/d.
            var grad = flowModel.PressureGradient(
                Ql: FlowRate.FromBblPerD(Ql), Qg: FlowRate.FromMmscfPerD(Qg), P: Pressure.FromPsi(P));

            // Unwrapped as psi per foot, with no sign change or bounds applied here.
            return grad.PsiPerFt;
        }

        /// <summary>
        /// Computes the upstream pressure over pipe_length from the downstream pressure. It takes
        /// no gas density, gas viscosity, Bl, Bg or Rs, which the gradient function needs.
        /// </summary>
        [ExcelUDF(
            UnicodeName = "PO.VFP.MukherjeeBrill.Pin",
            Description = "Calculates inlet pipe pressure using Mukherjee-Brill (1985), [psi]. For inclined wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity).")]
        public static double MukherjeeBrillPin(
            [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
            [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas rate, [mmscf/d].")] double Qg,
            [ExcelUDFParameter(UnicodeName = "P_out", Description = "Outlet pipe pressure, [psi].")] double P_out,
            [ExcelUDFParameter(UnicodeName = "T_degF", Description = "Temperature at middle point of the pipe, [degF].")] double T,
            [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double Rho_l,
            [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul,
            [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity, [dimensionless].")] double SGgas,
            [ExcelUDFParameter(UnicodeName = "IFT_gl", Description = "Liquid-gas interfacial (surface) tension, [dyne/cm].")] double IFTgl,
            [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double pipeID,
            [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double pipeLength,
            [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")] double pipeRoughness,
            [ExcelUDFParameter(UnicodeName = "pipe_angle", Description = "Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega].")] double pipeAngle)
        {
            // The caller's length in feet sets the span over which the pressure change is
            // computed.
            var pipe = new Pipe(Length.FromFeet(pipeLength), Angle.FromDegrees(pipeAngle), Roughness.From(pipeRoughness), Length.FromInches(pipeID));

            // With only gas gravity and temperature available for the gas, its properties have to
            // be derived inside the provider rather than taken from arguments. One temperature is
            // applied along the whole pipe.
            var fluid = new TraverseFluidProvider(
                gasSG: GasSpecificGravity.From(SGgas),
                liquidDensity: Density.FromLbPerFt3(Rho_l),
                liquidViscosity: Viscosity.FromCP(Ul),
                surfaceTension: InterfacialTension.FromDynesPerCm(IFTgl),
                temperature: Temperature.FromDegF(T));

            // A new model is built on each call from the pipe and the traverse provider.
            var flowModel = new MukherjeeBrillPipeFlowModel(pipe, fluid);

            // The outlet pressure is the known boundary value and the model returns the inlet
            // pressure. Its argument order differs from the spreadsheet order.
            var pin = flowModel.InletPressure(
                outletPressure: Pressure.FromPsi(P_out), Ql: FlowRate.FromBblPerD(Ql), Qg: FlowRate.FromMmscfPerD(Qg));

            // Unwrapped in psi.
            return pin.Psi;
        }

        /// <summary>
        /// The reverse of the inlet function: the inlet pressure is given and the outlet pressure
        /// is solved for over the same kind of pipe and fluid description.
        /// </summary>
        [ExcelUDF(
            UnicodeName = "PO.VFP.MukherjeeBrill.Pout",
            Description = "Calculates outlet pipe pressure using Mukherjee-Brill (1985), [psi]. For inclined wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity).")]
        public static double MukherjeeBrillPout(
            [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
            [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas rate, [mmscf/d].")] double Qg,
            [ExcelUDFParameter(UnicodeName = "P_in", Description = "Inlet pipe pressure, [psi].")] double P_in,
            [ExcelUDFParameter(UnicodeName = "T_degF", Description = "Temperature at middle point of the pipe, [degF].")] double T,
            [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double Rho_l,
            [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul,
            [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity, [dimensionless].")] double SGgas,
            [ExcelUDFParameter(UnicodeName = "IFT_gl", Description = "Liquid-gas interfacial (surface) tension, [dyne/cm].")] double IFTgl,
            [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double pipeID,
            [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double pipeLength,
            [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")] double pipeRoughness,
            [ExcelUDFParameter(UnicodeName = "pipe_angle", Description = "Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega].")] double pipeAngle)
        {
            // Length comes from pipe_length in feet, so a longer entry widens the gap between
            // inlet and outlet pressure that the model computes.
            var pipe = new Pipe(Length.FromFeet(pipeLength), Angle.FromDegrees(pipeAngle), Roughness.From(pipeRoughness), Length.FromInches(pipeID));

            // Identical to the inlet function's provider, so for the same inputs both directions
            // work from the same fluid description.
            var fluid = new TraverseFluidProvider(
                gasSG: GasSpecificGravity.From(SGgas),
                liquidDensity: Density.FromLbPerFt3(Rho_l),
                liquidViscosity: Viscosity.FromCP(Ul),
                surfaceTension: InterfacialTension.FromDynesPerCm(IFTgl),
                temperature: Temperature.FromDegF(T));

            // Fresh per call, with no state carried over from the inlet or gradient functions.
            var flowModel = new MukherjeeBrillPipeFlowModel(pipe, fluid);

            // P_in is the known boundary value here, and the model returns the downstream
            // pressure.
            var pout = flowModel.OutletPressure(
                inletPressure: Pressure.FromPsi(P_in), Ql: FlowRate.FromBblPerD(Ql), Qg: FlowRate.FromMmscfPerD(Qg));

            // Returned in psi, with no adjustment of the model's value.
            return pout.Psi;
        }
    }
}
