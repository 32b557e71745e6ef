/*
 * Exposes single-phase choke calculations as spreadsheet functions under the PO.SF.CH prefix, each
 * a one-line forward to GasChoke or LiquidChoke. Gas rate results are divided by MscfPerMmscf to
 * show mmscf/d, and gas rate inputs are multiplied by it before the call. The critical-ratio
 * function and every liquid function pass values through unchanged. No state is held, so calls are
 * independent of each other.
 */
using System.ComponentModel;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.SF;

/// <summary>
/// Single-phase choke flow functions.
/// </summary>
public static class SinglePhaseFunctions
{
    /// <summary>
    /// Same factor of 1000 as in PipelineFunctions, kept separately here. A sheet rate of 0.8
    /// mmscf/d reaches the engine as 800, and an engine rate of 800 is shown as 0.8.
    /// </summary>
    private const double MscfPerMmscf = 1000.0;

    #region Gas Choke (Single Phase)

    /// <summary>
    /// Takes both upstream and downstream pressure and leaves the choice of regime to
    /// GasChoke.Rate. This wrapper only divides the returned rate by 1000.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.CH.Gas.Rate", Description = "Gas flow rate through choke, [mmscf/d]. Automatically determines sonic or subsonic flow regime.")]
    public static double GasRate(
        [ExcelUDFParameter(UnicodeName = "P_up", Description = "Upstream pressure, [psi].")] double Pup,
        [ExcelUDFParameter(UnicodeName = "P_dn", Description = "Downstream pressure, [psi].")] double Pdn,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Upstream temperature, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "Cd", Description = "Discharge coefficient, [dimensionless].")] double Cd,
        [ExcelUDFParameter(UnicodeName = "k", Description = "Specific heat ratio Cp/Cv, [dimensionless].")] double k)
        => Mimebex.Engineering.SF.Choke.SinglePhase.GasChoke.Rate(Pup, Pdn, dChoke, SGgas, T, Cd, k) / MscfPerMmscf;

    /// <summary>
    /// Has no downstream-pressure argument. The result is divided by MscfPerMmscf, as in
    /// PO.SF.CH.Gas.Rate, so the two can be compared directly in adjacent cells.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.CH.Gas.Rate.Sonic", Description = "Gas flow rate at sonic (critical) conditions, [mmscf/d]. Rate independent of downstream pressure.")]
    public static double GasSonicRate(
        [ExcelUDFParameter(UnicodeName = "P_up", Description = "Upstream pressure, [psi].")] double Pup,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Upstream temperature, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "Cd", Description = "Discharge coefficient, [dimensionless].")] double Cd,
        [ExcelUDFParameter(UnicodeName = "k", Description = "Specific heat ratio Cp/Cv, [dimensionless].")] double k)
        => Mimebex.Engineering.SF.Choke.SinglePhase.GasChoke.SonicRate(Pup, dChoke, SGgas, T, Cd, k) / MscfPerMmscf;

    /// <summary>
    /// Works in the opposite direction from the sonic rate: Qg in mmscf/d is multiplied by 1000
    /// before reaching SonicPressure, and the pressure result is returned unscaled. Argument order
    /// follows the sonic-rate function, with Qg in place of P_up.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.CH.Gas.Pwh", Description = "Required upstream pressure for sonic gas flow, [psi].")]
    public static double GasPressure(
        [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas flow rate, [mmscf/d].")] double Qg,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Upstream temperature, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "Cd", Description = "Discharge coefficient, [dimensionless].")] double Cd,
        [ExcelUDFParameter(UnicodeName = "k", Description = "Specific heat ratio Cp/Cv, [dimensionless].")] double k)
        => Mimebex.Engineering.SF.Choke.SinglePhase.GasChoke.SonicPressure(Qg * MscfPerMmscf, dChoke, SGgas, T, Cd, k);

    /// <summary>
    /// Also multiplies Qg by 1000 on entry; the returned choke diameter in inches is not converted.
    /// Here P_up is an input and the diameter is the unknown.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.CH.Gas.Size", Description = "Required choke diameter for sonic gas flow, [in].")]
    public static double GasSize(
        [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas flow rate, [mmscf/d].")] double Qg,
        [ExcelUDFParameter(UnicodeName = "P_up", Description = "Upstream pressure, [psi].")] double Pup,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Upstream temperature, [degF].")] double T,
        [ExcelUDFParameter(UnicodeName = "Cd", Description = "Discharge coefficient, [dimensionless].")] double Cd,
        [ExcelUDFParameter(UnicodeName = "k", Description = "Specific heat ratio Cp/Cv, [dimensionless].")] double k)
        => Mimebex.Engineering.SF.Choke.SinglePhase.GasChoke.SonicChokeDiameter(Qg * MscfPerMmscf, Pup, SGgas, T, Cd, k);

    /// <summary>
    /// Depends only on k and involves no rate, so no conversion is applied. Its description states
    /// that flow is sonic when Pdn/Pup does not exceed the returned ratio.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.CH.Gas.Rcrit", Description = "Critical pressure ratio for gas (Pdn/Pup at sonic conditions), [dimensionless]. Flow is sonic when actual ratio <= critical ratio.")]
    public static double GasCriticalRatio(
        [ExcelUDFParameter(UnicodeName = "k", Description = "Specific heat ratio Cp/Cv, [dimensionless].")] double k)
        => Mimebex.Engineering.SF.Choke.SinglePhase.GasChoke.CriticalPressureRatio(k);

    #endregion

    #region Liquid Choke (Single Phase)

    /// <summary>
    /// The liquid choke functions use bbl/d directly, so no scaling constant appears. The four
    /// inputs go to LiquidChoke.Rate in declared order.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.CH.Liq.Rate", Description = "Liquid flow rate through choke, [bbl/d]. Uses Bernoulli equation for incompressible flow.")]
    public static double LiquidRate(
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "dP", Description = "Pressure drop across choke, [psi].")] double dP,
        [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double RhoL,
        [ExcelUDFParameter(UnicodeName = "Cd", Description = "Discharge coefficient, [dimensionless].")] double Cd)
        => Mimebex.Engineering.SF.Choke.SinglePhase.LiquidChoke.Rate(dChoke, dP, RhoL, Cd);

    /// <summary>
    /// Swaps dP for Ql relative to the rate function and keeps d_choke first; the values pass
    /// through unchanged.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.CH.Liq.dP", Description = "Pressure drop across choke for liquid flow, [psi].")]
    public static double LiquidDeltaP(
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid flow rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double RhoL,
        [ExcelUDFParameter(UnicodeName = "Cd", Description = "Discharge coefficient, [dimensionless].")] double Cd)
        => Mimebex.Engineering.SF.Choke.SinglePhase.LiquidChoke.PressureDrop(dChoke, Ql, RhoL, Cd);

    /// <summary>
    /// Here the diameter is the unknown, so Ql and dP lead. Neither the inputs nor the returned
    /// size in inches are converted.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SF.CH.Liq.Size", Description = "Required choke diameter for liquid flow, [in].")]
    public static double LiquidSize(
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid flow rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "dP", Description = "Pressure drop across choke, [psi].")] double dP,
        [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double RhoL,
        [ExcelUDFParameter(UnicodeName = "Cd", Description = "Discharge coefficient, [dimensionless].")] double Cd)
        => Mimebex.Engineering.SF.Choke.SinglePhase.LiquidChoke.ChokeDiameter(Ql, dP, RhoL, Cd);

    #endregion
}
