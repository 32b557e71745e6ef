/*
 * Exposes the Sachdeva and Ashford-Pierce two-phase choke models as worksheet functions, each
 * registered under a name from ChokeFunctionNames and forwarding its arguments unchanged to the
 * engineering library. For each model, the Rate function calls a static Rate method. The Pwh and
 * Size functions create a fresh choke object per call and call its WellheadPressure or
 * ChokeDiameter method, so nothing here is kept between worksheet calls. The three functions of a
 * model share the GLR, API, SG_gas, WC and T inputs in the same trailing order; only the first
 * three positions change with the quantity being solved for. Units follow the parameter
 * descriptions: psi, inches, bbl/d, SCF/STB, degF, and water cut as a 0 to 1 fraction.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.SF.Choke;
using Mimebex.Engineering.SF.Choke.MultiPhase;

namespace Mimebex.PO.Module.Udf.Category.SF;

/// <summary>
/// Subcritical two-phase choke flow functions.
/// </summary>
public static class SubcriticalFlowFunctions
{
    // ── Sachdeva (1986) Subcritical Two-Phase Flow ──

    [ExcelUDF(UnicodeName = ChokeFunctionNames.SachdevaRate,
              Description = "Liquid flow rate using Sachdeva (1986) two-phase mechanistic model, [bbl/d]. Handles both critical and subcritical flow.")]
    public static double SachdevaRate(
        [ExcelUDFParameter(UnicodeName = "P_up", Description = "Upstream pressure, [psi].")] double Pup,
        [ExcelUDFParameter(UnicodeName = "P_dn", Description = "Downstream pressure, [psi].")] double Pdn,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR,
        [ExcelUDFParameter(UnicodeName = "API", Description = "Oil API gravity, [dAPI].")] double API,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "WC", Description = "Water cut (0-1), [fraction].")] double WC,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Upstream temperature, [degF].")] double T)
        => SachdevaChoke.Rate(Pup, Pdn, dChoke, GLR, API, SGgas, WC, T);

    /// <summary>
    /// Takes the liquid rate in the first slot, where Rate takes upstream pressure, so a sheet
    /// solving back from Rate passes Ql here and keeps P_dn, d_choke and the fluid inputs as they
    /// were. No checks run at this layer, so every value reaches WellheadPressure as given.
    /// </summary>
    [ExcelUDF(UnicodeName = ChokeFunctionNames.SachdevaPwh,
              Description = "Wellhead (upstream) pressure using Sachdeva (1986) two-phase model for a target liquid rate, the inverse of PO.SF.CH.Sachdeva.Rate, [psi].")]
    public static double SachdevaPwh(
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "P_dn", Description = "Downstream pressure, [psi].")] double Pdn,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR,
        [ExcelUDFParameter(UnicodeName = "API", Description = "Oil API gravity, [dAPI].")] double API,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "WC", Description = "Water cut (0-1), [fraction].")] double WC,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Upstream temperature, [degF].")] double T)
        => new SachdevaChoke().WellheadPressure(Ql, Pdn, dChoke, GLR, API, SGgas, WC, T);

    /// <summary>
    /// Replaces d_choke with Ql in the third slot and keeps P_up first, so the argument order
    /// differs from SachdevaPwh. Moving a sheet formula between the two solvers needs the first
    /// three arguments rearranged. For example, Rate(P_up, P_dn, d_choke, ...) becomes Size(P_up,
    /// P_dn, Ql, ...) and Pwh(Ql, P_dn, d_choke, ...).
    /// </summary>
    [ExcelUDF(UnicodeName = ChokeFunctionNames.SachdevaSize,
              Description = "Choke diameter using Sachdeva (1986) two-phase model for a target liquid rate, the inverse of PO.SF.CH.Sachdeva.Rate, [in].")]
    public static double SachdevaSize(
        [ExcelUDFParameter(UnicodeName = "P_up", Description = "Upstream (wellhead) pressure, [psi].")] double Pup,
        [ExcelUDFParameter(UnicodeName = "P_dn", Description = "Downstream pressure, [psi].")] double Pdn,
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR,
        [ExcelUDFParameter(UnicodeName = "API", Description = "Oil API gravity, [dAPI].")] double API,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "WC", Description = "Water cut (0-1), [fraction].")] double WC,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Upstream temperature, [degF].")] double T)
        => new SachdevaChoke().ChokeDiameter(Pup, Pdn, Ql, GLR, API, SGgas, WC, T);

    // ── Ashford-Pierce (1975) Subcritical Two-Phase Flow ──

    [ExcelUDF(UnicodeName = ChokeFunctionNames.AshfordPierceRate,
              Description = "Liquid flow rate using Ashford-Pierce (1975) subcritical correction model, [bbl/d]. Extends critical flow correlations to subcritical conditions.")]
    public static double AshfordPierceRate(
        [ExcelUDFParameter(UnicodeName = "P_up", Description = "Upstream pressure, [psi].")] double Pup,
        [ExcelUDFParameter(UnicodeName = "P_dn", Description = "Downstream pressure, [psi].")] double Pdn,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR,
        [ExcelUDFParameter(UnicodeName = "API", Description = "Oil API gravity, [dAPI].")] double API,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "WC", Description = "Water cut (0-1), [fraction].")] double WC,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Upstream temperature, [degF].")] double T)
        => AshfordPierceChoke.Rate(Pup, Pdn, dChoke, GLR, API, SGgas, WC, T);

    /// <summary>
    /// Mirrors SachdevaPwh in argument order and wiring, differing only in the AshfordPierceChoke
    /// instance it builds, so a sheet can switch between the two models by changing the function
    /// name alone. Its result is whatever WellheadPressure returns, in psi per the attribute.
    /// </summary>
    [ExcelUDF(UnicodeName = ChokeFunctionNames.AshfordPiercePwh,
              Description = "Wellhead (upstream) pressure using Ashford-Pierce (1975) model for a target liquid rate, the inverse of PO.SF.CH.AshfordPierce.Rate, [psi].")]
    public static double AshfordPiercePwh(
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "P_dn", Description = "Downstream pressure, [psi].")] double Pdn,
        [ExcelUDFParameter(UnicodeName = "d_choke", Description = "Choke diameter, [in].")] double dChoke,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR,
        [ExcelUDFParameter(UnicodeName = "API", Description = "Oil API gravity, [dAPI].")] double API,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "WC", Description = "Water cut (0-1), [fraction].")] double WC,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Upstream temperature, [degF].")] double T)
        => new AshfordPierceChoke().WellheadPressure(Ql, Pdn, dChoke, GLR, API, SGgas, WC, T);

    /// <summary>
    /// Like SachdevaSize, builds a new AshfordPierceChoke for each call and passes every argument
    /// straight through. ChokeDiameter receives Pup, Pdn and Ql purely by position. Because every
    /// parameter is a double, reordering them here would compile yet pair values with the wrong
    /// inputs.
    /// </summary>
    [ExcelUDF(UnicodeName = ChokeFunctionNames.AshfordPierceSize,
              Description = "Choke diameter using Ashford-Pierce (1975) model for a target liquid rate, the inverse of PO.SF.CH.AshfordPierce.Rate, [in].")]
    public static double AshfordPierceSize(
        [ExcelUDFParameter(UnicodeName = "P_up", Description = "Upstream (wellhead) pressure, [psi].")] double Pup,
        [ExcelUDFParameter(UnicodeName = "P_dn", Description = "Downstream pressure, [psi].")] double Pdn,
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double Ql,
        [ExcelUDFParameter(UnicodeName = "GLR", Description = "Gas-liquid ratio, [SCF/STB].")] double GLR,
        [ExcelUDFParameter(UnicodeName = "API", Description = "Oil API gravity, [dAPI].")] double API,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air=1), [dimensionless].")] double SGgas,
        [ExcelUDFParameter(UnicodeName = "WC", Description = "Water cut (0-1), [fraction].")] double WC,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Upstream temperature, [degF].")] double T)
        => new AshfordPierceChoke().ChokeDiameter(Pup, Pdn, Ql, GLR, API, SGgas, WC, T);
}
