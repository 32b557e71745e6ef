/*
 * Exposes single-phase liquid pipe-flow calculations as spreadsheet functions, each registered
 * under a name from PipeFlowFunctionNames. Every method takes plain doubles in field units (bbl/d,
 * lb/ft3, cP, inches, feet, degrees and relative roughness) and wraps them in typed measure
 * values. It then calls PipeFlowIncompressible and reads the result back as a double through Dmnl
 * or Psi. The Reynolds number, frictional drop and gravity drop are static calls. The inlet and
 * outlet pressures first build a PipeFlowIncompressible instance from the pipe geometry and the
 * fluid properties. The methods share no state and none of them calls another.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.SinglePhase;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.VFP;

public static class SinglePhaseLiquidFunctions
{
    /// <summary>
    /// This is the only function here marked [Memoized]. Its parameters run Ql, Rho_l, pipe_ID, Ul,
    /// while the other functions that take both put Ul before pipe_ID.
    /// </summary>
    [ExcelUDF(UnicodeName = PipeFlowFunctionNames.LiqRe,
              Description = "Calculates Reynolds number for single phase pipe flow of incompressible, Newtonian fluid, [dimensionless].")]
    [Memoized]
    public static double LiqRe([ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
                               [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double Rho_l,
                               [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double
                                   pipeID, [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")]
                               double Ul)
    {
        // The diameter goes through Length.FromInches, so a 2.441 value means 2.441 in, not 2.441
        // ft.
        return PipeFlowIncompressible.ReynoldsNumberForLiquidFlow(FlowRate.FromBblPerD(Ql), Density.FromLbPerFt3(Rho_l), Length.FromInches(pipeID),
                                                                  Viscosity.FromCP(Ul)).Dmnl;
    }

    /// <summary>
    /// The roughness argument is relative, so a dimensionless ratio is passed straight to
    /// Roughness.From and no diameter unit applies to it.
    /// </summary>
    [ExcelUDF(UnicodeName = PipeFlowFunctionNames.LiqDPfrc,
              Description = "Calculates frictional pressure drop from Fanning equation for single-phase flow of an incompressible, Newtonian fluid, [psi].")]
    public static double LiqDPfrc([ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
                                  [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double Rho_l,
                                  [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul,
                                  [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double pipeID,
                                  [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double pipeLength,
                                  [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")]
                                  double pipeRoughness)
    {
        // The library order is rate, viscosity, density, diameter, roughness, length. It differs
        // from the spreadsheet order, where density comes before viscosity and length before
        // roughness, so this mapping must be rechecked whenever either side is edited.
        return PipeFlowIncompressible.FrictionalPressureDrop(FlowRate.FromBblPerD(Ql), Viscosity.FromCP(Ul), Density.FromLbPerFt3(Rho_l),
                                                             Length.FromInches(pipeID), Roughness.From(pipeRoughness), Length.FromFeet(pipeLength)).Psi;
    }

    /// <summary>
    /// Only density, length and angle feed this result; rate and viscosity play no part. Negative
    /// angles describe downward flow, per the parameter description.
    /// </summary>
    [ExcelUDF(UnicodeName = PipeFlowFunctionNames.LiqDPgrv,
              Description = "Calculates potential energy pressure drop for single-phase flow of an incompressible, Newtonian fluid, [psi].")]
    public static double LiqDPgrv([ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double Rho_l,
                                  [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double pipeLength,
                                  [ExcelUDFParameter(UnicodeName = "pipe_angle",
                                                     Description = "Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega].")]
                                  double pipeAngle)
    {
        // Callers give the angle in degrees, and Angle.FromDegrees converts it, so a vertical
        // producer is 90, not π/2.
        return PipeFlowIncompressible.PotentialEnergyPressureDrop(Density.FromLbPerFt3(Rho_l), Length.FromFeet(pipeLength),
                                                                  Angle.FromDegrees(pipeAngle)).Psi;
    }

    /// <summary>
    /// Solves for the upstream pressure from a known outlet pressure and rate. Its argument list is
    /// the same as LiqPout's, except that P_out replaces P_in.
    /// </summary>
    [ExcelUDF(UnicodeName = PipeFlowFunctionNames.LiqPin, Description = "Calculates inlet pipe pressure for single phase pipe flow of incompressible, Newtonian fluid, [psi].")]
    public static double LiqPin([ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
                                [ExcelUDFParameter(UnicodeName = "P_out", Description = "Outlet pipe pressure, [psi].")] double P_out,
                                [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double Rho_l,
                                [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul,
                                [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double pipeID,
                                [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double pipeLength,
                                [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")]
                                double pipeRoughness,
                                [ExcelUDFParameter(UnicodeName = "pipe_angle",
                                                   Description = "Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega].")]
                                double pipeAngle)
    {
        // The target-typed geometry object takes length, angle, roughness and inner diameter in
        // that order, which is a different order from the spreadsheet parameters.
        return new PipeFlowIncompressible(
                   new(Length.FromFeet(pipeLength), Angle.FromDegrees(pipeAngle), Roughness.From(pipeRoughness), Length.FromInches(pipeID)),
                   Density.FromLbPerFt3(Rho_l), Viscosity.FromCP(Ul))
              .InletPressure(Pressure.FromPsi(P_out), FlowRate.FromBblPerD(Ql)).Psi;
    }

    /// <summary>
    /// Mirrors LiqPin: it takes the inlet pressure and calls OutletPressure instead of
    /// InletPressure on an identically built pipe and fluid.
    /// </summary>
    [ExcelUDF(UnicodeName = PipeFlowFunctionNames.LiqPout, Description = "Calculates outlet pipe pressure for single phase pipe flow of incompressible, Newtonian fluid, [psi].")]
    public static double LiqPout([ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
                                 [ExcelUDFParameter(UnicodeName = "P_in", Description = "Inlet pipe pressure, [psi].")] double P_in,
                                 [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double Rho_l,
                                 [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul,
                                 [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double pipeID,
                                 [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double pipeLength,
                                 [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Pipe relative roughness, [dimensionless].")]
                                 double pipeRoughness,
                                 [ExcelUDFParameter(UnicodeName = "pipe_angle",
                                                    Description = "Pipe angle from horizontal — 0 is horizontal, 90 a vertical producer, -90 a vertical injector, [dega].")]
                                 double pipeAngle)
    {
        // A fresh PipeFlowIncompressible is built on every call, so nothing computed for LiqPin is
        // reused here.
        return new PipeFlowIncompressible(
                   new(Length.FromFeet(pipeLength), Angle.FromDegrees(pipeAngle), Roughness.From(pipeRoughness), Length.FromInches(pipeID)),
                   Density.FromLbPerFt3(Rho_l), Viscosity.FromCP(Ul))
              .OutletPressure(Pressure.FromPsi(P_in), FlowRate.FromBblPerD(Ql)).Psi;
    }
}
