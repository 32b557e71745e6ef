/*
 * Exposes the Duns and Ros multiphase correlation as three Excel worksheet functions: a pressure
 * gradient at one pressure, an inlet pressure from a known outlet pressure, and an outlet pressure
 * from a known inlet pressure. The structure matches the Beggs and Brill functions: each call
 * builds a Pipe, a fluid provider and a DunsAndRosPipeFlowModel, and returns a double in psi/ft or
 * psi. None of these functions accepts a pipe angle, because each one fixes the pipe at 90 degrees
 * from horizontal. The class has no fields, so calls share no state.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Engineering.VFP.MultiPhase;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Providers;

namespace Mimebex.PO.Module.Udf.Category.VFP
{
    /// <summary>
    /// Static with no fields; results depend only on the arguments and the model calls.
    /// </summary>
    public static class DunsAndRosFunctions
    {
        /// <summary>
        /// Returns the gradient at a single pressure P from in-situ fluid properties supplied by
        /// the caller, which should all describe the fluid at that P. There is no pipe_angle
        /// parameter, so a deviated well cannot be modelled through this function; the pipe is set
        /// vertical in code.
        /// </summary>
        [ExcelUDF(
                UnicodeName = "PO.VFP.DunsRos.dPdL",
                Description = "Calculates pressure gradient using Duns and Ros (1963) correlation, [psi/ft]. For vertical gas wells with liquid, high GOR wells."
            )]
        public static double DunsRosGrad(
            [ExcelUDFParameter(
                 UnicodeName = "Ql",
                Description = "Liquid rate, [bbl/d].")]
            double Ql,
            [ExcelUDFParameter(
                UnicodeName = "Qg",
                Description = "Gas rate, [mmscf/d].")]
            double Qg,
            [ExcelUDFParameter(
                UnicodeName = "P",
                Description = "Pressure, [psi].")]
            double P,
            [ExcelUDFParameter(
                UnicodeName = "Rho_l",
                Description = "Liquid density at in-situ conditions, [lb/ft3].")]
            double Rho_l,
            [ExcelUDFParameter(
                UnicodeName = "Ul",
                Description = "Liquid viscosity at in-situ conditions, [cP].")]
            double Ul,
            [ExcelUDFParameter(
                UnicodeName = "Bl",
                Description = "Liquid formation volume factor, [bbl/STB].")]
            double Bl,
            [ExcelUDFParameter(
                UnicodeName = "Rho_g",
                Description = "Gas density at in-situ conditions, [lb/ft3].")]
            double Rho_g,
            [ExcelUDFParameter(
                UnicodeName = "Ug",
                Description = "Gas viscosity at in-situ conditions, [cP].")]
            double Ug,
            [ExcelUDFParameter(
                UnicodeName = "Bg",
                Description = "Gas formation volume factor, [rcf/scf].")]
            double Bg,
            [ExcelUDFParameter(
                UnicodeName = "IFT_gl",
                Description = "Liquid-gas interfacial (surface) tension, [dyne/cm].")]
            double IFTgl,
            [ExcelUDFParameter(
                UnicodeName = "Rs",
                Description = "Solution gas-oil ratio, [SCF/STB].")]
            double Rs,
            [ExcelUDFParameter(
                UnicodeName = "pipe_ID",
                Description = "Pipe inner diameter, [in].")]
            double pipeID,
            [ExcelUDFParameter(
                UnicodeName = "pipe_roughness",
                Description = "Pipe relative roughness, [dimensionless].")]
            double pipeRoughness)
        {
            // All three functions here hard-code 90. In the angle convention described by the
            // Beggs and Brill functions, 90 is a vertical producer, so these functions cannot
            // describe downward flow from the worksheet. The 100 ft length below is fixed because
            // the Pipe constructor takes a length, while PressureGradient is evaluated at one
            // pressure.
            var vertAngle = 90; // [degrees] Duns and Ros only for vertical pipes
            // ------------------------------------------------------------
            // Create Pipe instance
            // ------------------------------------------------------------
            var pipe = new Pipe(
                Length.FromFeet(100), // Arbitrary length
                Angle.FromDegrees(vertAngle),
                Roughness.From(pipeRoughness),
                Length.FromInches(pipeID)
            );

            // These are the same fixed in-situ properties, converted from worksheet units, as in
            // the Beggs and Brill gradient function. Only the model class differs, so the two
            // gradients can be compared for identical inputs.
            var fluidProvider = new DirectFluidProvider(
                    gasDensity: Density.FromLbPerFt3(Rho_g),
                    gasViscosity: Viscosity.FromCP(Ug),
                    liquidDensity: Density.FromLbPerFt3(Rho_l),
                    liquidViscosity: Viscosity.FromCP(Ul),
                    surfaceTension: InterfacialTension.FromDynesPerCm(IFTgl),
                    oilFVF: VolumeFactor.FromBblPerStb(Bl),
                    gasFVF: VolumeFactor.FromRcfPerScf(Bg),
                    solutionGOR: SolutionRelation.FromScfPerStb(Rs)
                );

            // The constructor takes the same Pipe and provider arguments as
            // BeggsAndBrillPipeFlowModel, which is what lets the two UDF classes share their input
            // lists.
            var pipeFlowModel = new DunsAndRosPipeFlowModel(pipe, fluidProvider);

            // Rates are converted from bbl/d and MMscf/d and the pressure from psi, and PsiPerFt
            // returns the gradient as a number. For example, Ql = 500 and Qg = 2 mean 500 bbl/d of
            // liquid and 2 MMscf/d of gas.
            return pipeFlowModel
                .PressureGradient(
                    Ql: FlowRate.FromBblPerD(Ql),
                    Qg: FlowRate.FromMmscfPerD(Qg),
                    P: Pressure.FromPsi(P)
                    )
                .PsiPerFt;
        }

        /// <summary>
        /// Returns the pressure at the pipe inlet from the outlet pressure over the full
        /// pipe_length, with the pipe angle fixed at vertical. Gas properties are not inputs; only
        /// gas specific gravity and a mid-pipe temperature are passed on.
        /// </summary>
        [ExcelUDF(
                UnicodeName = "PO.VFP.DunsRos.Pin",
                Description = "Calculates inlet pipe pressure using Duns and Ros (1963), [psi]. Vertical gas wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity)."
            )]
        public static double DunsRosPin(
            [ExcelUDFParameter(
                 UnicodeName = "Ql",
                Description = "Liquid rate, [bbl/d].")]
            double Ql,
            [ExcelUDFParameter(
                UnicodeName = "Qg",
                Description = "Gas rate, [mmscf/d].")]
            double Qg,
            [ExcelUDFParameter(
                UnicodeName = "P_out",
                Description = "Outlet pipe pressure, [psi].")]
            double P_out,
            [ExcelUDFParameter(
                UnicodeName = "T_degF",
                Description = "Temperature at middle point of the pipe, [degF].")]
            double T,
            [ExcelUDFParameter(
                UnicodeName = "Rho_l",
                Description = "Liquid density, [lb/ft3].")]
            double Rho_l,
            [ExcelUDFParameter(
                UnicodeName = "Ul",
                Description = "Liquid viscosity, [cP].")]
            double Ul,
            [ExcelUDFParameter(
                UnicodeName = "SG_gas",
                Description = "Gas specific gravity, [dimensionless].")]
            double SGgas,
            [ExcelUDFParameter(
                UnicodeName = "IFT_gl",
                Description = "Liquid-gas interfacial (surface) tension, [dyne/cm].")]
            double IFTgl,
            [ExcelUDFParameter(
                UnicodeName = "pipe_ID",
                Description = "Pipe inner diameter, [in].")]
            double pipeID,
            [ExcelUDFParameter(
                UnicodeName = "pipe_length",
                Description = "Pipe length, [ft].")]
            double pipeLength,
            [ExcelUDFParameter(
                UnicodeName = "pipe_roughness",
                Description = "Pipe relative roughness, [dimensionless].")]
            double pipeRoughness
            )
        {
            // Fixed at 90 degrees as in the gradient function. Here pipe_length is a real input,
            // because the result spans the whole pipe.
            var vertAngle = 90; // [degrees] Duns and Ros only for vertical pipes
            // ------------------------------------------------------------
            // Create Pipe instance
            // ------------------------------------------------------------
            var pipe = new Pipe(
                Length.FromFeet(pipeLength),
                Angle.FromDegrees(vertAngle),
                Roughness.From(pipeRoughness),
                Length.FromInches(pipeID)
            );

            // Only gas gravity, liquid density and viscosity, IFT and one temperature reach the
            // provider. Bl, Bg, Rs, gas density and gas viscosity, which the gradient function
            // needs, are not inputs here.
            var fluidProvider = new TraverseFluidProvider(
                    GasSpecificGravity.From(SGgas),
                    Density.FromLbPerFt3(Rho_l),
                    Viscosity.FromCP(Ul),
                    InterfacialTension.FromDynesPerCm(IFTgl),
                    Temperature.FromDegF(T)
                );

            // Model built fresh for this call from the vertical pipe and the traverse provider.
            var pipeFlowModel = new DunsAndRosPipeFlowModel(pipe, fluidProvider);

            // The known outlet pressure goes in first, as outletPressure; .Psi returns the
            // computed inlet pressure in psi.
            return pipeFlowModel
                .InletPressure(
                    outletPressure: Pressure.FromPsi(P_out),
                    Ql: FlowRate.FromBblPerD(Ql),
                    Qg: FlowRate.FromMmscfPerD(Qg))
                .Psi;
        }

        /// <summary>
        /// Reverse of DunsRosPin: given P_in, it returns the downstream pressure, and all other
        /// inputs are the same.
        /// </summary>
        [ExcelUDF(
                UnicodeName = "PO.VFP.DunsRos.Pout",
                Description = "Calculates outlet pipe pressure using Duns and Ros (1963), [psi]. Vertical gas wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity)."
            )]
        public static double DunsRosPout(
            [ExcelUDFParameter(
                 UnicodeName = "Ql",
                Description = "Liquid rate, [bbl/d].")]
            double Ql,
            [ExcelUDFParameter(
                UnicodeName = "Qg",
                Description = "Gas rate, [mmscf/d].")]
            double Qg,
            [ExcelUDFParameter(
                UnicodeName = "P_in",
                Description = "Inlet pipe pressure, [psi].")]
            double P_in,
            [ExcelUDFParameter(
                UnicodeName = "T_degF",
                Description = "Temperature at middle point of the pipe, [degF].")]
            double T,
            [ExcelUDFParameter(
                UnicodeName = "Rho_l",
                Description = "Liquid density, [lb/ft3].")]
            double Rho_l,
            [ExcelUDFParameter(
                UnicodeName = "Ul",
                Description = "Liquid viscosity, [cP].")]
            double Ul,
            [ExcelUDFParameter(
                UnicodeName = "SG_gas",
                Description = "Gas specific gravity, [dimensionless].")]
            double SGgas,
            [ExcelUDFParameter(
                UnicodeName = "IFT_gl",
                Description = "Liquid-gas interfacial (surface) tension, [dyne/cm].")]
            double IFTgl,
            [ExcelUDFParameter(
                UnicodeName = "pipe_ID",
                Description = "Pipe inner diameter, [in].")]
            double pipeID,
            [ExcelUDFParameter(
                UnicodeName = "pipe_length",
                Description = "Pipe length, [ft].")]
            double pipeLength,
            [ExcelUDFParameter(
                UnicodeName = "pipe_roughness",
                Description = "Pipe relative roughness, [dimensionless].")]
            double pipeRoughness
            )
        {
            // Same fixed vertical angle; any change to how the angle is handled has to be made in
            // all three functions.
            var vertAngle = 90; // [degrees] Duns and Ros only for vertical pipes
            // ------------------------------------------------------------
            // Create Pipe instance
            // ------------------------------------------------------------
            var pipe = new Pipe(
                Length.FromFeet(pipeLength),
                Angle.FromDegrees(vertAngle),
                Roughness.From(pipeRoughness),
                Length.FromInches(pipeID)
            );

            // Identical to the provider in DunsRosPin: the single temperature T is the only
            // temperature given for the whole pipe.
            var fluidProvider = new TraverseFluidProvider(
                    GasSpecificGravity.From(SGgas),
                    Density.FromLbPerFt3(Rho_l),
                    Viscosity.FromCP(Ul),
                    InterfacialTension.FromDynesPerCm(IFTgl),
                    Temperature.FromDegF(T)
                );

            // One model per call; the class holds no instance to reuse.
            var pipeFlowModel = new DunsAndRosPipeFlowModel(pipe, fluidProvider);

            // OutletPressure takes the known inlet pressure and both rates; .Psi gives the value
            // returned to the cell.
            return pipeFlowModel
                .OutletPressure(
                    inletPressure: Pressure.FromPsi(P_in),
                    Ql: FlowRate.FromBblPerD(Ql),
                    Qg: FlowRate.FromMmscfPerD(Qg))
                .Psi;
        }
    }
}
