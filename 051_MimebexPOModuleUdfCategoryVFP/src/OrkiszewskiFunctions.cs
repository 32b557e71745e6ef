/*
 * Exposes the Orkiszewski multiphase correlation to Excel as three worksheet functions: a pressure
 * gradient at one point, and the inlet or outlet pressure across a pipe of given length. Each
 * function turns plain doubles into unit-typed measures, builds a vertical Pipe and a fluid
 * provider, passes both to an OrkiszewskiPipeFlowModel and unwraps the result into psi or psi/ft.
 * The gradient function takes fluid properties the caller has already evaluated at in-situ
 * conditions. The two pressure functions pass gas gravity and temperature instead. No state is
 * shared: every call builds its own pipe, provider and model.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Engineering.VFP.MultiPhase;
using Mimebex.Engineering.VFP.Providers;

namespace Mimebex.PO.Module.Udf.Category.VFP;

public static class OrkiszewskiFunctions
{
    #region PO.VFP.Orkiszewski.dPdL
    /// <summary>
    /// Returns the gradient at the single pressure P, so the caller must supply each density,
    /// viscosity, volume factor and Rs already evaluated at that pressure; this function does not
    /// take gas gravity or temperature.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.VFP.Orkiszewski.dPdL",
        Description = "Calculates pressure gradient using Orkiszewski (1967) correlation, [psi/ft]. Vertical wells, widely used industry standard.")]
    public static double OrkiszewskiGrad(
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
        // The gradient takes no length input, so the pipe gets a fixed 100 ft that the caller
        // cannot change, and 90 degrees fixes it as vertical. Length and diameter are both Length
        // values, so swapping them would still compile; keep length first and diameter last.
        var pipe = new Pipe(Length.FromFeet(100), Angle.FromDegrees(90), Roughness.From(pipeRoughness), Length.FromInches(pipeID));

        // Arguments are positional and gas comes first: gas density and viscosity, then liquid
        // density and viscosity, tension, liquid then gas volume factor, then Rs. The two Density
        // and two Viscosity arguments would compile if swapped, so this order must match the
        // provider exactly.
        var fluidProvider = new DirectFluidProvider(
            Density.FromLbPerFt3(Rho_g),
            Viscosity.FromCP(Ug),
            Density.FromLbPerFt3(Rho_l),
            Viscosity.FromCP(Ul),
            InterfacialTension.FromDynesPerCm(IFTgl),
            VolumeFactor.FromBblPerStb(Bl),
            VolumeFactor.FromRcfPerScf(Bg),
            SolutionRelation.FromScfPerStb(Rs));

        var model = new OrkiszewskiPipeFlowModel(pipe, fluidProvider);

        // Liquid and gas rates are both FlowRate, so the compiler does not check that liquid comes
        // before gas; pressure is last in this call, and the gradient is read back in psi per
        // foot.
        return model.PressureGradient(
            FlowRate.FromBblPerD(Ql),
            FlowRate.FromMmscfPerD(Qg),
            Pressure.FromPsi(P)).PsiPerFt;
    }
    #endregion

    #region PO.VFP.Orkiszewski.Pin
    /// <summary>
    /// Works backward from the known outlet pressure to the inlet across pipeLength feet of
    /// vertical pipe. Gas density, viscosity and volume factor are not inputs here, and only one
    /// temperature is passed, described as the mid-pipe value.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.VFP.Orkiszewski.Pin",
        Description = "Calculates inlet pipe pressure using Orkiszewski (1967), [psi]. Vertical wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity).")]
    public static double OrkiszewskiPin(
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
        // Same vertical 90 degree pipe as the gradient, but the length now comes from the caller
        // in feet while the diameter is in inches.
        var pipe = new Pipe(Length.FromFeet(pipeLength), Angle.FromDegrees(90), Roughness.From(pipeRoughness), Length.FromInches(pipeID));

        // Traverse maps; gas properties derived internally using DAK and LGE
        var fluidProvider = new TraverseFluidProvider(
            GasSpecificGravity.From(SGgas),
            Density.FromLbPerFt3(Rho_l),
            Viscosity.FromCP(Ul),
            InterfacialTension.FromDynesPerCm(IFTgl),
            Temperature.FromDegF(T));

        var model = new OrkiszewskiPipeFlowModel(pipe, fluidProvider);

        // The argument order differs from PressureGradient: the known pressure comes first, then
        // liquid and gas rates. P_out is the fixed boundary, and the inlet pressure is returned in
        // psi.
        return model.InletPressure(
            Pressure.FromPsi(P_out),
            FlowRate.FromBblPerD(Ql),
            FlowRate.FromMmscfPerD(Qg)).Psi;
    }
    #endregion

    #region PO.VFP.Orkiszewski.Pout
    /// <summary>
    /// Identical to OrkiszewskiPin except that the known boundary is the inlet pressure and
    /// OutletPressure is called. A change to the pipe or provider setup in one of the two should be
    /// made in the other as well.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.VFP.Orkiszewski.Pout",
        Description = "Calculates outlet pipe pressure using Orkiszewski (1967), [psi]. Vertical wells. Gas properties (ρg, μg, Bg) use DAK (Z-factor) and LGE (viscosity).")]
    public static double OrkiszewskiPout(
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

        // Traverse maps; gas properties derived internally using DAK and LGE
        var fluidProvider = new TraverseFluidProvider(
            GasSpecificGravity.From(SGgas),
            Density.FromLbPerFt3(Rho_l),
            Viscosity.FromCP(Ul),
            InterfacialTension.FromDynesPerCm(IFTgl),
            Temperature.FromDegF(T));

        var model = new OrkiszewskiPipeFlowModel(pipe, fluidProvider);

        // P_in is the known boundary here; the outlet pressure is returned in psi, with rates
        // after pressure as in InletPressure.
        return model.OutletPressure(
            Pressure.FromPsi(P_in),
            FlowRate.FromBblPerD(Ql),
            FlowRate.FromMmscfPerD(Qg)).Psi;
    }
    #endregion
}
