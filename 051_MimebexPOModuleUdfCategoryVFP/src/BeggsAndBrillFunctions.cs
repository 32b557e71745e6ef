/*
 * Exposes the Beggs and Brill multiphase pipe-flow model as three Excel worksheet functions: a
 * pressure gradient at one pressure, an inlet pressure from a known outlet pressure, and an outlet
 * pressure from a known inlet pressure. Each function turns its plain double arguments into typed
 * measures in fixed field units, builds a Pipe and a fluid-property provider, and hands both to a
 * new BeggsAndBrillPipeFlowModel. It then reads the model's answer back as a bare double in psi/ft
 * or psi. The class has no fields, so calls share no state and each worksheet evaluation builds
 * its objects anew.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Engineering.VFP.MultiPhase;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Providers;

namespace Mimebex.PO.Module.Udf.Category.VFP
{
    /// <summary>
    /// Static with no fields, so each method's result depends only on its arguments and the model
    /// calls it makes.
    /// </summary>
    public static class BeggsAndBrillFunctions
    {

        /// <summary>
        /// Returns dP/dL at the single pressure P. Unlike the Pin and Pout functions, it takes
        /// in-situ fluid properties directly (densities, viscosities, volume factors, Rs and IFT)
        /// rather than gas gravity and temperature. The caller therefore has to supply values that
        /// all describe the fluid at that same P.
        /// </summary>
        [ExcelUDF(
                UnicodeName = "PO.VFP.BeggsBrill.dPdL",
                Description = "Calculates pressure gradient for multiphase pipe flow using Beggs and Brill (1973) correlation, [psi/ft]. Can be applied for any wellbore inclination and flow direction."
            )]
        public static double BeggsBrillGrad(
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
            double pipeRoughness,
            [ExcelUDFParameter(
                UnicodeName = "pipe_angle",
                Description = "Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega]."
            )]
            double pipeAngle)
        {
            // ------------------------------------------------------------
            // Create Pipe instance
            // ------------------------------------------------------------
            var pipe = new Pipe(
                Length.FromFeet(100), // Arbitrary length
                Angle.FromDegrees(pipeAngle),
                Roughness.From(pipeRoughness),
                Length.FromInches(pipeID)
            );

            // DirectFluidProvider is built from fixed values only, with no pressure or temperature
            // input of its own. Units are converted here through the From... factories (lb/ft3,
            // cP, dyne/cm, bbl/STB, rcf/scf, scf/STB), so worksheet inputs must be in exactly
            // those units.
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

            // The same model class serves all three functions in this class; only the provider
            // type and the method called differ between them.
            var pipeFlowModel = new BeggsAndBrillPipeFlowModel(pipe, fluidProvider);

            // PressureGradient receives the liquid rate as bbl/d, the gas rate as MMscf/d and P as
            // psi, and PsiPerFt extracts the plain number returned to the cell. For example, Qg =
            // 1.5 is read as 1.5 MMscf/d, not 1500 Mscf/d.
            return pipeFlowModel
                .PressureGradient(
                    Ql: FlowRate.FromBblPerD(Ql),
                    Qg: FlowRate.FromMmscfPerD(Qg),
                    P: Pressure.FromPsi(P)
                    )
                .PsiPerFt;
        }

        /// <summary>
        /// Finds the pressure at the upstream end from the known downstream pressure: P_out, both
        /// rates and the pipe go to InletPressure, and the result is returned in psi. Unlike the
        /// gradient function, pipe_length is a real input here, because the answer is a pressure
        /// across the whole pipe rather than a rate of change.
        /// </summary>
        [ExcelUDF(
                UnicodeName = "PO.VFP.BeggsBrill.Pin",
                Description = "Calculates inlet pipe pressure using Beggs and Brill (1973), [psi]. For any wellbore inclination. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity)."
            )]
        public static double BeggsBrillPin(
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
            double pipeRoughness,
            [ExcelUDFParameter(
                UnicodeName = "pipe_angle",
                Description = "Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega]."
            )]
            double pipeAngle)
        {
            // ------------------------------------------------------------
            // Create Pipe instance
            // ------------------------------------------------------------
            var pipe = new Pipe(
                Length.FromFeet(pipeLength),
                Angle.FromDegrees(pipeAngle),
                Roughness.From(pipeRoughness),
                Length.FromInches(pipeID)
            );

            // TraverseFluidProvider receives no gas density, gas viscosity, Bg, Bl or Rs. It is
            // given gas specific gravity, liquid density and viscosity, IFT and one temperature,
            // so working out gas properties is left to the provider. The single mid-point
            // temperature is the only temperature given for the whole length.
            var fluidProvider = new TraverseFluidProvider(
                    GasSpecificGravity.From(SGgas),
                    Density.FromLbPerFt3(Rho_l),
                    Viscosity.FromCP(Ul),
                    InterfacialTension.FromDynesPerCm(IFTgl),
                    Temperature.FromDegF(T)
                );

            // Same model class as the gradient function, now paired with the traverse provider
            // instead of fixed properties.
            var pipeFlowModel = new BeggsAndBrillPipeFlowModel(pipe, fluidProvider);

            // The known pressure is passed first, as outletPressure. The named arguments keep
            // P_out from being taken for an inlet value, and .Psi returns the computed inlet
            // pressure in psi.
            return pipeFlowModel
                .InletPressure(
                    outletPressure: Pressure.FromPsi(P_out),
                    Ql: FlowRate.FromBblPerD(Ql),
                    Qg: FlowRate.FromMmscfPerD(Qg))
                .Psi;
        }

        /// <summary>
        /// Mirror of BeggsBrillPin: P_in replaces P_out and the downstream pressure is returned.
        /// Every other input is the same, so the two functions can sit on one worksheet row to work
        /// in either direction along a pipe.
        /// </summary>
        [ExcelUDF(
                UnicodeName = "PO.VFP.BeggsBrill.Pout",
                Description = "Calculates outlet pipe pressure using Beggs and Brill (1973), [psi]. For any wellbore inclination. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity)."
            )]
        public static double BeggsBrillPout(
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
            double pipeRoughness,
            [ExcelUDFParameter(
                UnicodeName = "pipe_angle",
                Description = "Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega]."
            )]
            double pipeAngle)
        {
            // ------------------------------------------------------------
            // Create Pipe instance
            // ------------------------------------------------------------
            var pipe = new Pipe(
                Length.FromFeet(pipeLength),
                Angle.FromDegrees(pipeAngle),
                Roughness.From(pipeRoughness),
                Length.FromInches(pipeID)
            );

            // Built exactly as in BeggsBrillPin. A change to the provider inputs has to be made in
            // both places, and in the Duns and Ros counterparts, to keep the functions consistent.
            var fluidProvider = new TraverseFluidProvider(
                    GasSpecificGravity.From(SGgas),
                    Density.FromLbPerFt3(Rho_l),
                    Viscosity.FromCP(Ul),
                    InterfacialTension.FromDynesPerCm(IFTgl),
                    Temperature.FromDegF(T)
                );

            // A fresh model per call, matching Pin.
            var pipeFlowModel = new BeggsAndBrillPipeFlowModel(pipe, fluidProvider);

            // OutletPressure takes the known inlet pressure and both rates; .Psi converts the
            // returned pressure to the psi value the cell shows.
            return pipeFlowModel
                .OutletPressure(
                    inletPressure: Pressure.FromPsi(P_in),
                    Ql: FlowRate.FromBblPerD(Ql),
                    Qg: FlowRate.FromMmscfPerD(Qg))
                .Psi;
        }
    }
}
