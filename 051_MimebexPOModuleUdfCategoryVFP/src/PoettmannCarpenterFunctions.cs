/*
 * Exposes the Poettmann-Carpenter no-slip correlation to Excel through the same three entry points
 * as the Orkiszewski functions: a point gradient, an inlet pressure and an outlet pressure. Each
 * call converts its doubles into typed measures, builds a vertical Pipe and a fluid provider, and
 * gives both to a PoettmannCarpenterPipeFlowModel whose result is returned as a bare number. The
 * gradient function takes in-situ gas and liquid properties directly through a
 * DirectFluidProvider. The pressure functions take gas specific gravity and a mid-pipe temperature
 * through a TraverseFluidProvider. Nothing is cached or shared between calls.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Engineering.VFP.MultiPhase;
using Mimebex.Engineering.VFP.Providers;

namespace Mimebex.PO.Module.Udf.Category.VFP;

public static class PoettmannCarpenterFunctions
{
    #region PO.VFP.PoettmannCarpenter.dPdL
    /// <summary>
    /// Point gradient at pressure P. Every fluid property argument must already be evaluated at P,
    /// because the provider receives them as given, with no gas gravity or temperature to work
    /// from.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.VFP.PoettmannCarpenter.dPdL",
        Description = "Calculates pressure gradient using Poettmann-Carpenter (1952), [psi/ft]. Historical no-slip method for high-rate dispersed bubble flow.")]
    public static double PoettmannCarpenterGrad(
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
        [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")] double pipeRoughness)
    {
        // The 100 ft length is fixed because the gradient call has no length input, and the 90
        // degree angle makes the pipe vertical. Both Length arguments share a type, so their order
        // (length first, diameter last) is not checked by the compiler.
        var pipe = new Pipe(Length.FromFeet(100), Angle.FromDegrees(90), Roughness.From(pipeRoughness), Length.FromInches(pipeID));

        // Gas density and viscosity are passed before the liquid ones, the reverse of the UDF
        // parameter list. Same-typed pairs such as the two densities would still compile if
        // swapped, so keep this order.
        var fluidProvider = new DirectFluidProvider(
            Density.FromLbPerFt3(Rho_g),
            Viscosity.FromCP(Ug),
            Density.FromLbPerFt3(Rho_l),
            Viscosity.FromCP(Ul),
            InterfacialTension.FromDynesPerCm(IFTgl),
            VolumeFactor.FromBblPerStb(Bl),
            VolumeFactor.FromRcfPerScf(Bg),
            SolutionRelation.FromScfPerStb(Rs));

        // The model is the only part that differs from the Orkiszewski gradient; pipe and provider
        // are built the same way.
        var model = new PoettmannCarpenterPipeFlowModel(pipe, fluidProvider);

        // Rates go in as liquid then gas, both FlowRate, so the compiler does not enforce their
        // order; pressure is last, and the result is in psi per foot.
        return model.PressureGradient(
            FlowRate.FromBblPerD(Ql),
            FlowRate.FromMmscfPerD(Qg),
            Pressure.FromPsi(P)).PsiPerFt;
    }
    #endregion

    #region PO.VFP.PoettmannCarpenter.Pin
    /// <summary>
    /// Computes the inlet pressure from a known outlet pressure over pipeLength feet of vertical
    /// pipe. The caller gives gas specific gravity and one mid-pipe temperature instead of gas
    /// density, viscosity and volume factor.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.VFP.PoettmannCarpenter.Pin",
        Description = "Calculates inlet pipe pressure using Poettmann-Carpenter (1952), [psi]. No-slip method. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity).")]
    public static double PoettmannCarpenterPin(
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
        [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")] double pipeRoughness)
    {
        var pipe = new Pipe(Length.FromFeet(pipeLength), Angle.FromDegrees(90), Roughness.From(pipeRoughness), Length.FromInches(pipeID));

        // Gas properties are not passed in. The provider receives only gas gravity, liquid density
        // and viscosity, tension and the single temperature T.
        var fluidProvider = new TraverseFluidProvider(
            GasSpecificGravity.From(SGgas),
            Density.FromLbPerFt3(Rho_l),
            Viscosity.FromCP(Ul),
            InterfacialTension.FromDynesPerCm(IFTgl),
            Temperature.FromDegF(T));

        var model = new PoettmannCarpenterPipeFlowModel(pipe, fluidProvider);

        // Pressure comes before the two rates here, unlike PressureGradient; P_out is the fixed
        // end, and the returned inlet pressure is in psi.
        return model.InletPressure(
            Pressure.FromPsi(P_out),
            FlowRate.FromBblPerD(Ql),
            FlowRate.FromMmscfPerD(Qg)).Psi;
    }
    #endregion

    #region PO.VFP.PoettmannCarpenter.Pout
    /// <summary>
    /// Same construction as PoettmannCarpenterPin, but it starts from the inlet pressure and calls
    /// OutletPressure. Keep the two setups in step when editing either.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.VFP.PoettmannCarpenter.Pout",
        Description = "Calculates outlet pipe pressure using Poettmann-Carpenter (1952), [psi]. No-slip method. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity).")]
    public static double PoettmannCarpenterPout(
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
        [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")] double pipeRoughness)
    {
        var pipe = new Pipe(Length.FromFeet(pipeLength), Angle.FromDegrees(90), Roughness.From(pipeRoughness), Length.FromInches(pipeID));

        var fluidProvider = new TraverseFluidProvider(
            GasSpecificGravity.From(SGgas),
            Density.FromLbPerFt3(Rho_l),
            Viscosity.FromCP(Ul),
            InterfacialTension.FromDynesPerCm(IFTgl),
            Temperature.FromDegF(T));

        var model = new PoettmannCarpenterPipeFlowModel(pipe, fluidProvider);

        // The known inlet pressure comes first, then liquid and gas rates; the outlet pressure is
        // returned in psi.
        return model.OutletPressure(
            Pressure.FromPsi(P_in),
            FlowRate.FromBblPerD(Ql),
            FlowRate.FromMmscfPerD(Qg)).Psi;
    }
    #endregion
}
