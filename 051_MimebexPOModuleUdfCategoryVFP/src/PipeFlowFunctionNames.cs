/*
 * Holds the spreadsheet-facing names of the pipe-flow functions as string constants, grouped by
 * correlation or fluid. Each value starts with the "PO.VFP." prefix, which matches the Category
 * declared by VfpFunctionsModule. SinglePhaseLiquidFunctions passes these constants as the
 * UnicodeName of its ExcelUDF attributes, so the strings here are the names the functions are
 * registered under. The class has no state or logic beyond these values.
 */
using System;

namespace Mimebex.PO.Module.Udf.Category.VFP;

/// <summary>
/// Changing a value here changes the UnicodeName of every ExcelUDF that references it, such as the
/// Liq functions in SinglePhaseLiquidFunctions, without any change at the call site.
/// </summary>
public static class PipeFlowFunctionNames
{
    // Full-stack correlations
    public const String BeggsBrillGrad  = "PO.VFP.BeggsBrill.dPdL";
    /// <summary>
    /// Each full-stack correlation has the same triple of suffixes: dPdL, Pin and Pout.
    /// </summary>
    public const String BeggsBrillPin   = "PO.VFP.BeggsBrill.Pin";
    public const String BeggsBrillPout  = "PO.VFP.BeggsBrill.Pout";
    public const String GrayGrad        = "PO.VFP.Gray.dPdL";
    public const String GrayPin         = "PO.VFP.Gray.Pin";
    public const String GrayPout        = "PO.VFP.Gray.Pout";
    public const String HagedornBrownGrad = "PO.VFP.HagedornBrown.dPdL";
    public const String HagedornBrownPin  = "PO.VFP.HagedornBrown.Pin";
    public const String HagedornBrownPout = "PO.VFP.HagedornBrown.Pout";

    // Single-phase helpers
    public const String GasRe    = "PO.VFP.Gas.Re";
    /// <summary>
    /// The Gas group has Re, Pin and Pout, but no dPdL entry.
    /// </summary>
    public const String GasPin   = "PO.VFP.Gas.Pin";
    public const String GasPout  = "PO.VFP.Gas.Pout";
    public const String LiqRe     = "PO.VFP.Liq.Re";
    /// <summary>
    /// Unlike the Gas group, the Liq group also has separate dPfrc and dPgrv entries.
    /// </summary>
    public const String LiqDPfrc  = "PO.VFP.Liq.dPfrc";
    public const String LiqDPgrv  = "PO.VFP.Liq.dPgrv";
    public const String LiqPin    = "PO.VFP.Liq.Pin";
    public const String LiqPout   = "PO.VFP.Liq.Pout";

    // Full-stack correlations (additional)
    public const String AnsariGrad           = "PO.VFP.Ansari.dPdL";
    /// <summary>
    /// These additional correlations keep the same dPdL, Pin and Pout suffix pattern as the first
    /// group.
    /// </summary>
    public const String AnsariPin            = "PO.VFP.Ansari.Pin";
    public const String AnsariPout           = "PO.VFP.Ansari.Pout";
    public const String HasanKabirGrad       = "PO.VFP.HasanKabir.dPdL";
    public const String HasanKabirPin        = "PO.VFP.HasanKabir.Pin";
    public const String HasanKabirPout       = "PO.VFP.HasanKabir.Pout";
    public const String MukherjeeBrillGrad   = "PO.VFP.MukherjeeBrill.dPdL";
    public const String MukherjeeBrillPin    = "PO.VFP.MukherjeeBrill.Pin";
    public const String MukherjeeBrillPout   = "PO.VFP.MukherjeeBrill.Pout";
    public const String OrkiszewskiGrad      = "PO.VFP.Orkiszewski.dPdL";
    public const String OrkiszewskiPin       = "PO.VFP.Orkiszewski.Pin";
    public const String OrkiszewskiPout      = "PO.VFP.Orkiszewski.Pout";
    public const String DunsRosGrad          = "PO.VFP.DunsRos.dPdL";
    public const String DunsRosPin           = "PO.VFP.DunsRos.Pin";
    public const String DunsRosPout          = "PO.VFP.DunsRos.Pout";
    public const String AzizGrad             = "PO.VFP.Aziz.dPdL";
    public const String AzizPin              = "PO.VFP.Aziz.Pin";
    public const String AzizPout             = "PO.VFP.Aziz.Pout";
    public const String PoettmannCarpenterGrad  = "PO.VFP.PoettmannCarpenter.dPdL";
    public const String PoettmannCarpenterPin   = "PO.VFP.PoettmannCarpenter.Pin";
    public const String PoettmannCarpenterPout  = "PO.VFP.PoettmannCarpenter.Pout";
}
