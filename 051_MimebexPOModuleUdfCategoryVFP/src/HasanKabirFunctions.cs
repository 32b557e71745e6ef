/*
 * Exposes the Hasan-Kabir multiphase pipe-flow model as three spreadsheet functions: the pressure
 * gradient at one pressure, and the inlet or outlet pressure across a pipe of a given length. Each
 * function turns its raw double arguments into typed measures and builds a Pipe and a fluid
 * provider. It wraps them in a HasanKabirPipeFlowModel and unwraps the typed result back to a
 * double in psi or psi/ft. The gradient function takes in-situ fluid properties directly. The two
 * pressure functions pass only gas gravity, temperature and liquid properties, and leave the gas
 * properties to the provider. No state is kept between calls, since each call builds its own
 * objects.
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
    /// Holds no fields, so calls share nothing and may run in any order. The spreadsheet-facing
    /// names and unit texts live in the attributes, not in the method or parameter names.
    /// </summary>
    public static class HasanKabirFunctions
    {
        /// <summary>
        /// Evaluates the gradient at a single pressure, so the caller supplies no pipe length.
        /// Every fluid property must already be at the in-situ conditions of P: the provider is
        /// handed fixed values, and nothing in this method recomputes them from P.
        /// </summary>
        [ExcelUDF(
            UnicodeName = "PO.VFP.HasanKabir.dPdL",
            Description = "Calculates pressure gradient using Hasan-Kabir (1988) mechanistic model, [psi/ft]. For deviated wells and annular geometry.")]
        public static double HasanKabirGrad(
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
            // The length is fixed at 100 ft because there is no length argument. Angle, roughness
            // and diameter come from the caller, with the diameter read in inches and the
            // roughness passed as a plain ratio.
            var pipe = new Pipe(Length.FromFeet(100), Angle.FromDegrees(pipeAngle), Roughness.From(pipeRoughness), Length.FromInches(pipeID));
            // Named arguments keep same-typed pairs from being silently swapped, such as gas and
            // liquid density (both Density) or oil and gas volume factor (both VolumeFactor). Bl
            // goes into the oilFVF slot and Rs into solutionGOR.
            var fluid = new DirectFluidProvider(
                gasDensity: Density.FromLbPerFt3(Rho_g),
                gasViscosity: Viscosity.FromCP(Ug),
                liquidDensity: Density.FromLbPerFt3(Rho_l),
                liquidViscosity: Viscosity.FromCP(Ul),
                surfaceTension: InterfacialTension.FromDynesPerCm(IFTgl),
                oilFVF: VolumeFactor.FromBblPerStb(Bl),
                gasFVF: VolumeFactor.FromRcfPerScf(Bg),
                solutionGOR: SolutionRelation.FromScfPerStb(Rs));

            // The model is built on each call from this pipe and provider and is not reused.
            var flowModel = new HasanKabirPipeFlowModel(pipe, fluid);

            // Rates are converted from field units, liquid in bbl/d and gas in mmscf/d. A Qg of 2
            // therefore means two million standard cubic feet per day, not 2 scf/d.
            var grad = flowModel.PressureGradient(
                Ql: FlowRate.FromBblPerD(Ql), Qg: FlowRate.FromMmscfPerD(Qg), P: Pressure.FromPsi(P));

            // The typed gradient is unwrapped in psi per foot. Its sign is whatever the model
            // returns, because no clamping or absolute value is applied here.
            return grad.PsiPerFt;
        }

        /// <summary>
        /// Solves for the upstream pressure from the known downstream pressure over the full
        /// pipe_length. Unlike the gradient function, it takes gas gravity and one mid-pipe
        /// temperature in place of gas density, viscosity and volume factor, and it takes no Bl or
        /// Rs.
        /// </summary>
        [ExcelUDF(
            UnicodeName = "PO.VFP.HasanKabir.Pin",
            Description = "Calculates inlet pipe pressure using Hasan-Kabir (1988), [psi]. For deviated wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity).")]
        public static double HasanKabirPin(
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
            // Here the length comes from the caller in feet, so the computed pressure change spans
            // the whole entered pipe.
            var pipe = new Pipe(Length.FromFeet(pipeLength), Angle.FromDegrees(pipeAngle), Roughness.From(pipeRoughness), Length.FromInches(pipeID));

            // Gas density, viscosity and volume factor are not given, so the provider has to work
            // them out from gas gravity and temperature. A single temperature is used for the
            // whole pipe.
            var fluid = new TraverseFluidProvider(
                gasSG: GasSpecificGravity.From(SGgas),
                liquidDensity: Density.FromLbPerFt3(Rho_l),
                liquidViscosity: Viscosity.FromCP(Ul),
                surfaceTension: InterfacialTension.FromDynesPerCm(IFTgl),
                temperature: Temperature.FromDegF(T));

            // The same model type as in the gradient function, differing only in the provider it
            // receives.
            var flowModel = new HasanKabirPipeFlowModel(pipe, fluid);

            // The model takes the known outlet pressure first and then the two rates, an order
            // that differs from the spreadsheet argument order.
            var pin = flowModel.InletPressure(
                outletPressure: Pressure.FromPsi(P_out), Ql: FlowRate.FromBblPerD(Ql), Qg: FlowRate.FromMmscfPerD(Qg));

            // The result is unwrapped in psi, matching the unit stated in the attribute.
            return pin.Psi;
        }

        /// <summary>
        /// Mirrors the inlet function in the other direction: the upstream pressure is known and
        /// the downstream pressure is solved for over pipe_length.
        /// </summary>
        [ExcelUDF(
            UnicodeName = "PO.VFP.HasanKabir.Pout",
            Description = "Calculates outlet pipe pressure using Hasan-Kabir (1988), [psi]. For deviated wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity).")]
        public static double HasanKabirPout(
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
            // The length is taken from the caller here rather than fixed, so the result depends on
            // the entered length.
            var pipe = new Pipe(Length.FromFeet(pipeLength), Angle.FromDegrees(pipeAngle), Roughness.From(pipeRoughness), Length.FromInches(pipeID));

            // Built exactly as in the inlet function, so both directions see the same fluid
            // description for the same inputs.
            var fluid = new TraverseFluidProvider(
                gasSG: GasSpecificGravity.From(SGgas),
                liquidDensity: Density.FromLbPerFt3(Rho_l),
                liquidViscosity: Viscosity.FromCP(Ul),
                surfaceTension: InterfacialTension.FromDynesPerCm(IFTgl),
                temperature: Temperature.FromDegF(T));

            // A fresh model per call; nothing from an earlier inlet or outlet calculation is
            // carried over.
            var flowModel = new HasanKabirPipeFlowModel(pipe, fluid);

            // P_in is passed as inletPressure, and the outlet pressure that results is returned.
            var pout = flowModel.OutletPressure(
                inletPressure: Pressure.FromPsi(P_in), Ql: FlowRate.FromBblPerD(Ql), Qg: FlowRate.FromMmscfPerD(Qg));

            // Unwrapped in psi.
            return pout.Psi;
        }
    }
}
