/*
 * Exposes single-phase pipeline calculations as spreadsheet functions. Each static method carries
 * an ExcelUDF name under the PO.SF.PL prefix and forwards its arguments, in one expression, to
 * GasPipeline or LiquidPipeline. Gas rates cross between the sheet's mmscf/d and the engine calls
 * through MscfPerMmscf: rates returned by the engine are divided by it, and flow-rate inputs are
 * multiplied by it before the call. Gas density, every liquid function and the friction factor
 * pass values straight through with no unit step. The class holds no state beyond that constant,
 * so calls are independent and may run in any order.
 */
using System.ComponentModel;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.SF;

/// <summary>
/// Single-phase pipeline flow functions.
/// </summary>
public static class PipelineFunctions
{
    /// <summary>
    /// Scale between the sheet's mmscf/d and the rate used in the engine calls, 1000 per unit. A
    /// sheet rate of 2.5 is passed on as 2500, and an engine rate of 2500 comes back as 2.5.
    /// SinglePhaseFunctions keeps its own copy of the same value, so change both together.
    /// </summary>
    private const double MscfPerMmscf = 1000.0;
    #region Gas Pipeline (Single Phase)

    /// <summary>
    /// Divides the engine's Weymouth result by MscfPerMmscf so the cell shows mmscf/d; an engine
    /// value of 12000 appears as 12. Pressures, diameter, length in miles, temperature, Z and
    /// efficiency E go through untouched and in declared order, so the engine receives exactly the
    /// units typed in the sheet.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Gas.Weymouth.Rate", Description = "Gas flow rate using Weymouth equation for high-pressure large-diameter pipelines, [mmscf/d].")]
    public static double GasRateWeymouth(
        [ExcelUDFParameter(UnicodeName = "P_in", Description = "Inlet pressure, [psi].")] double P_in,
        [ExcelUDFParameter(UnicodeName = "P_out", Description = "Outlet pressure, [psi].")] double P_out,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d,
        [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [mi].")] double L,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SG_gas,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Average temperature, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor, [dimensionless].")] double Z,
        [ExcelUDFParameter(UnicodeName = "E", Description = "Pipeline efficiency (0-1), [fraction].")] double E)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.GasPipeline.FlowRateWeymouth(P_in, P_out, d, L, SG_gas, T, Z, E) / MscfPerMmscf;

    /// <summary>
    /// Same shape as the Weymouth rate: identical parameter list and order, with only the engine
    /// method changed, and the result is again divided by 1000. All eight arguments are doubles, so
    /// any reordering in the forwarding call would compile without warning; keep it aligned with
    /// the declaration.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Gas.PanhandleA.Rate", Description = "Gas flow rate using Panhandle A equation for medium-pressure transmission, [mmscf/d].")]
    public static double GasRatePanhandleA(
        [ExcelUDFParameter(UnicodeName = "P_in", Description = "Inlet pressure, [psi].")] double P_in,
        [ExcelUDFParameter(UnicodeName = "P_out", Description = "Outlet pressure, [psi].")] double P_out,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d,
        [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [mi].")] double L,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SG_gas,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Average temperature, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor, [dimensionless].")] double Z,
        [ExcelUDFParameter(UnicodeName = "E", Description = "Pipeline efficiency (0-1), [fraction].")] double E)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.GasPipeline.FlowRatePanhandleA(P_in, P_out, d, L, SG_gas, T, Z, E) / MscfPerMmscf;

    /// <summary>
    /// Third rate variant with the same eight inputs, differing only in the engine method called.
    /// Dividing by MscfPerMmscf is what makes its output comparable cell for cell with
    /// PO.SF.PL.Gas.Weymouth.Rate and PO.SF.PL.Gas.PanhandleA.Rate.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Gas.PanhandleB.Rate", Description = "Gas flow rate using Panhandle B equation for high-pressure large-diameter transmission, [mmscf/d].")]
    public static double GasRatePanhandleB(
        [ExcelUDFParameter(UnicodeName = "P_in", Description = "Inlet pressure, [psi].")] double P_in,
        [ExcelUDFParameter(UnicodeName = "P_out", Description = "Outlet pressure, [psi].")] double P_out,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d,
        [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [mi].")] double L,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SG_gas,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Average temperature, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor, [dimensionless].")] double Z,
        [ExcelUDFParameter(UnicodeName = "E", Description = "Pipeline efficiency (0-1), [fraction].")] double E)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.GasPipeline.FlowRatePanhandleB(P_in, P_out, d, L, SG_gas, T, Z, E) / MscfPerMmscf;

    /// <summary>
    /// Works in the opposite direction from the rate function. The sheet's Qg in mmscf/d is
    /// multiplied by MscfPerMmscf before the call, so Qg = 3 reaches the engine as 3000. The
    /// returned outlet pressure in psi is passed back without scaling. Qg takes the first position,
    /// where P_out sits in the rate signature.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Gas.Weymouth.Pout", Description = "Outlet pressure for gas pipeline using Weymouth equation, [psi].")]
    public static double GasOutletPressureWeymouth(
        [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas flow rate, [mmscf/d].")] double Qg,
        [ExcelUDFParameter(UnicodeName = "P_in", Description = "Inlet pressure, [psi].")] double P_in,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d,
        [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [mi].")] double L,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SG_gas,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Average temperature, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor, [dimensionless].")] double Z,
        [ExcelUDFParameter(UnicodeName = "E", Description = "Pipeline efficiency (0-1), [fraction].")] double E)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.GasPipeline.OutletPressureWeymouth(Qg * MscfPerMmscf, P_in, d, L, SG_gas, T, Z, E);

    /// <summary>
    /// Panhandle A counterpart of the Weymouth outlet pressure, with the same inbound scaling of
    /// Qg, the same argument order and no conversion on the returned pressure.
    /// PO.SF.PL.Gas.PanhandleA.Rate divides by 1000 on output and this function multiplies by 1000
    /// on input, so a rate cell from that function can be fed here without manual rescaling.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Gas.PanhandleA.Pout", Description = "Outlet pressure for gas pipeline using Panhandle A equation, [psi].")]
    public static double GasOutletPressurePanhandleA(
        [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas flow rate, [mmscf/d].")] double Qg,
        [ExcelUDFParameter(UnicodeName = "P_in", Description = "Inlet pressure, [psi].")] double P_in,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d,
        [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [mi].")] double L,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SG_gas,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Average temperature, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor, [dimensionless].")] double Z,
        [ExcelUDFParameter(UnicodeName = "E", Description = "Pipeline efficiency (0-1), [fraction].")] double E)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.GasPipeline.OutletPressurePanhandleA(Qg * MscfPerMmscf, P_in, d, L, SG_gas, T, Z, E);

    /// <summary>
    /// Panhandle B version of the outlet-pressure pair. Qg is multiplied by MscfPerMmscf on entry,
    /// and the pressure result is returned unscaled, as in the two functions above.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Gas.PanhandleB.Pout", Description = "Outlet pressure for gas pipeline using Panhandle B equation, [psi].")]
    public static double GasOutletPressurePanhandleB(
        [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas flow rate, [mmscf/d].")] double Qg,
        [ExcelUDFParameter(UnicodeName = "P_in", Description = "Inlet pressure, [psi].")] double P_in,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d,
        [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [mi].")] double L,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SG_gas,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Average temperature, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor, [dimensionless].")] double Z,
        [ExcelUDFParameter(UnicodeName = "E", Description = "Pipeline efficiency (0-1), [fraction].")] double E)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.GasPipeline.OutletPressurePanhandleB(Qg * MscfPerMmscf, P_in, d, L, SG_gas, T, Z, E);

    /// <summary>
    /// Scales Qg by MscfPerMmscf on entry, like the outlet-pressure functions, then hands diameter,
    /// pressure, temperature and Z to the engine. Gas specific gravity is not part of this call.
    /// The returned velocity in ft/s is not rescaled.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Gas.Vel", Description = "Gas velocity at pipeline conditions, [ft/s].")]
    public static double GasVelocity(
        [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas flow rate at standard conditions, [mmscf/d].")] double Qg,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pipeline pressure, [psi].")] double P,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Pipeline temperature, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor, [dimensionless].")] double Z)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.GasPipeline.Velocity(Qg * MscfPerMmscf, d, P, T, Z);

    /// <summary>
    /// The only gas function with no unit step. It takes no flow rate, so P, T, SG_gas and Z go to
    /// the engine in declared order, and the density comes back as is.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Gas.Rho", Description = "Gas density at pipeline conditions, [lb/ft3].")]
    public static double GasDensity(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pipeline pressure, [psi].")] double P,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Pipeline temperature, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SG_gas,
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor, [dimensionless].")] double Z)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.GasPipeline.GasDensity(P, T, SG_gas, Z);

    /// <summary>
    /// Multiplies Qg by MscfPerMmscf before the call; the result is dimensionless, so nothing is
    /// applied on the way out. The viscosity argument is named Ug on the sheet but mu_gas in C#,
    /// and formulas see only the UnicodeName.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Gas.Re", Description = "Reynolds number for gas pipeline flow.")]
    public static double GasReynolds(
        [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas flow rate, [mmscf/d].")] double Qg,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SG_gas,
        [ExcelUDFParameter(UnicodeName = "Ug", Description = "Gas viscosity, [cP].")] double mu_gas)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.GasPipeline.ReynoldsNumber(Qg * MscfPerMmscf, d, SG_gas, mu_gas);

    #endregion

    #region Liquid Pipeline (Single Phase)

    /// <summary>
    /// Passes the liquid rate in bbl/d and the length in ft without scaling. The sheet lists
    /// pipe_ID before pipe_length, but the engine call takes L before d. Both are doubles, so
    /// swapping them by mistake would compile and silently give wrong pressure drops.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Liq.dP", Description = "Pressure drop for liquid pipeline using Darcy-Weisbach equation, [psi].")]
    public static double LiquidDeltaP(
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid flow rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double rho_l,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double mu_l,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d,
        [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Relative roughness (e/D), [dimensionless].")] double e_D)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.LiquidPipeline.PressureDrop(Ql, rho_l, mu_l, L, d, e_D);

    /// <summary>
    /// Works in the opposite direction from PO.SF.PL.Liq.dP: dP replaces Ql as the first argument,
    /// and the returned rate is not rescaled. The same L-before-d ordering applies in the
    /// forwarding call.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Liq.Rate", Description = "Liquid flow rate for given pressure drop using Darcy-Weisbach, [bbl/d].")]
    public static double LiquidRate(
        [ExcelUDFParameter(UnicodeName = "dP", Description = "Available pressure drop, [psi].")] double dP,
        [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double rho_l,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double mu_l,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d,
        [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Relative roughness (e/D), [dimensionless].")] double e_D)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.LiquidPipeline.FlowRate(dP, rho_l, mu_l, L, d, e_D);

    /// <summary>
    /// Adds the elevation change dH, outlet minus inlet, as the last argument. The other arguments
    /// follow the dP function's engine order, with L ahead of d, and neither the inputs nor the
    /// result are converted.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Liq.Pout", Description = "Outlet pressure for liquid pipeline, [psi].")]
    public static double LiquidOutletPressure(
        [ExcelUDFParameter(UnicodeName = "P_in", Description = "Inlet pressure, [psi].")] double P_in,
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid flow rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double rho_l,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double mu_l,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d,
        [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Relative roughness (e/D), [dimensionless].")] double e_D,
        [ExcelUDFParameter(UnicodeName = "dH", Description = "Elevation change (outlet-inlet), [ft].")] double dH)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.LiquidPipeline.OutletPressure(P_in, Ql, rho_l, mu_l, L, d, e_D, dH);

    /// <summary>
    /// Mirror of the outlet-pressure function, with P_out in place of P_in. Argument order and the
    /// L-before-d ordering are identical, so edits to one should be copied to the other.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Liq.Pin", Description = "Required inlet pressure for liquid pipeline, [psi].")]
    public static double LiquidInletPressure(
        [ExcelUDFParameter(UnicodeName = "P_out", Description = "Desired outlet pressure, [psi].")] double P_out,
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid flow rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double rho_l,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double mu_l,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d,
        [ExcelUDFParameter(UnicodeName = "pipe_length", Description = "Pipe length, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Relative roughness (e/D), [dimensionless].")] double e_D,
        [ExcelUDFParameter(UnicodeName = "dH", Description = "Elevation change (outlet-inlet), [ft].")] double dH)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.LiquidPipeline.InletPressure(P_out, Ql, rho_l, mu_l, L, d, e_D, dH);

    /// <summary>
    /// Needs only the rate and the diameter, and both pass straight through: Ql in bbl/d and d in
    /// inches.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Liq.Vel", Description = "Liquid velocity in pipeline, [ft/s].")]
    public static double LiquidVelocity(
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid flow rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.LiquidPipeline.Velocity(Ql, d);

    /// <summary>
    /// The sheet order is Ql, pipe_ID, Rho_l, Ul, but the engine receives Ql, rho_l, d, mu_l, so
    /// diameter and density trade places in the call. Keep that mapping when editing, because both
    /// are doubles and a mix-up would compile.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Liq.Re", Description = "Reynolds number for liquid pipeline flow.")]
    public static double LiquidReynolds(
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid flow rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "pipe_ID", Description = "Pipe inner diameter, [in].")] double d,
        [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double rho_l,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double mu_l)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.LiquidPipeline.ReynoldsNumber(Ql, rho_l, d, mu_l);

    /// <summary>
    /// Registered without a Liq segment in its name, so it sits beside both groups as a shared
    /// helper, yet it calls into LiquidPipeline. Re and e_D pass through unchanged, so a value from
    /// PO.SF.PL.Gas.Re or PO.SF.PL.Liq.Re can be supplied.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.PL.Ff", Description = "Moody friction factor using Chen correlation.")]
    public static double FrictionFactor(
        [ExcelUDFParameter(UnicodeName = "Re", Description = "Reynolds number, [dimensionless].")] double Re,
        [ExcelUDFParameter(UnicodeName = "pipe_roughness", Description = "Relative roughness (e/D), [dimensionless].")] double e_D)
        => Mimebex.Engineering.SF.Pipeline.SinglePhase.LiquidPipeline.MoodyFrictionFactor(Re, e_D);

    #endregion
}
