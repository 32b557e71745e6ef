/*
 * Wraps the single-phase compressible gas calculations of PipeFlowCompressible as Excel functions:
 * a Reynolds number, and the inlet or outlet pressure of a pipe. Each function converts the
 * worksheet doubles into unit-typed measures, makes one static call and returns the bare number.
 * Unlike the multiphase functions, no model or provider object is built. The caller supplies Z,
 * gas viscosity and a single mid-pipe temperature directly, and the pipe angle is an input rather
 * than fixed at vertical.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.Core;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.SinglePhase;

namespace Mimebex.PO.Module.Udf.Category.VFP;

public static class SinglePhaseGasFunctions
{
    #region PO.VFP.Gas.Re
    /// <summary>
    /// Only this function in the file carries [Memoized]; the pressure functions do not. It needs
    /// just rate, gravity, diameter and viscosity, with no pressure, temperature or Z.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.VFP.Gas.Re",
        Description = "Calculates Reynolds number for single phase pipe flow of gas (compressible fluid), [dimensionless].")]
    [Memoized]
    public static double GasRe(
        [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas rate, [mmscf/d].")] double Qg,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity, [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double pipeID,
        [ExcelUDFParameter(UnicodeName = "Ug", Description = "Gas viscosity, [cP].")] double Ug)
    {
        // The rate is at standard conditions (mmscf/d), so no in-situ pressure or temperature
        // enters this call.
        var result = PipeFlowCompressible.ReynoldsNumberForGasFlow(
            FlowRate.FromMmscfPerD(Qg),
            GasSpecificGravity.From(SGgas),
            Length.FromInches(pipeID),
            Viscosity.FromCP(Ug));

        // The dimensionless value is unwrapped through Dmnl.
        return result.Dmnl;
    }
    #endregion

    #region PO.VFP.Gas.Pin
    /// <summary>
    /// Takes a known outlet pressure and returns the inlet pressure. Z, viscosity and temperature
    /// are single caller-supplied values for the whole pipe. The angle is signed: positive for
    /// upward flow and negative for a downward injector.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.VFP.Gas.Pin",
        Description = "Calculates inlet pipe pressure for single phase pipe flow of gas (compressible fluid), [psi].")]
    public static double GasPin(
        [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas rate, [mmscf/d].")] double Qg,
        [ExcelUDFParameter(UnicodeName = "P_out", Description = "Outlet pipe pressure, [psi].")] double P_out,
        [ExcelUDFParameter(UnicodeName = "T_degF", Description = "Temperature at middle point of the pipe, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity, [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "Ug", Description = "Gas viscosity, [cP].")] double Ug,
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor (Z), [dimensionless].")] double zFactor,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double pipeID,
        [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double pipeLength,
        [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")] double pipeRoughness,
        [ExcelUDFParameter(UnicodeName = "pipe_angle", Description = "Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega].")] double pipeAngle)
    {
        // The argument order differs from the UDF parameter order: length and diameter come before
        // angle and roughness, and Z, T, gravity and viscosity come last. Length and diameter
        // share the Length type, so swapping them would still compile; keep length first.
        var result = PipeFlowCompressible.InletPipePressureForGasFlow(
            FlowRate.FromMmscfPerD(Qg),
            Pressure.FromPsi(P_out),
            Length.FromFeet(pipeLength),
            Length.FromInches(pipeID),
            Angle.FromDegrees(pipeAngle),
            Roughness.From(pipeRoughness),
            GasCompressibilityFactor.From(zFactor),
            Temperature.FromDegF(T),
            GasSpecificGravity.From(SGgas),
            Viscosity.FromCP(Ug));

        return result.Psi;
    }
    #endregion

    #region PO.VFP.Gas.Pout
    /// <summary>
    /// Mirror of GasPin: it starts from a known inlet pressure and returns the outlet pressure,
    /// with the same inputs and the same signed angle convention.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.VFP.Gas.Pout",
        Description = "Calculates outlet pipe pressure for single phase pipe flow of gas (compressible fluid), [psi].")]
    public static double GasPout(
        [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas rate, [mmscf/d].")] double Qg,
        [ExcelUDFParameter(UnicodeName = "P_in", Description = "Inlet pipe pressure, [psi].")] double P_in,
        [ExcelUDFParameter(UnicodeName = "T_degF", Description = "Temperature at middle point of the pipe, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity, [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "Ug", Description = "Gas viscosity, [cP].")] double Ug,
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor (Z), [dimensionless].")] double zFactor,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double pipeID,
        [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double pipeLength,
        [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")] double pipeRoughness,
        [ExcelUDFParameter(UnicodeName = "pipe_angle", Description = "Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega].")] double pipeAngle)
    {
        // Uses the same positional order as the inlet call, with P_in as the known pressure. The
        // two Length arguments must stay in length-then-diameter order, because the compiler
        // cannot tell them apart.
        var result = PipeFlowCompressible.OutletPipePressureForGasFlow(
            FlowRate.FromMmscfPerD(Qg),
            Pressure.FromPsi(P_in),
            Length.FromFeet(pipeLength),
            Length.FromInches(pipeID),
            Angle.FromDegrees(pipeAngle),
            Roughness.From(pipeRoughness),
            GasCompressibilityFactor.From(zFactor),
            Temperature.FromDegF(T),
            GasSpecificGravity.From(SGgas),
            Viscosity.FromCP(Ug));

        return result.Psi;
    }
    #endregion
}
