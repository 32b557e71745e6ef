/*
 * Holds the worksheet names under which the flow assurance functions are registered, as
 * compile-time constants read by the UnicodeName of each ExcelUDF attribute in the hydrate,
 * corrosion and erosion classes. Every name follows PO.FA.group.quantity, sometimes with a further
 * suffix, and each constant is used by exactly one function in those classes. Changing a value
 * changes the registered name itself.
 */
using System.Reflection;

namespace Mimebex.PO.Module.Udf.Category.FA;

/// <summary>
/// String constants for Flow Assurance function registration.
/// Using constants prevents typos in function names.
/// </summary>
public static class FaFunctionNames
{
    // Hydrate Functions
    public const string HydrateTeq = "PO.FA.Hydrate.Teq";
    public const string HydratePeq = "PO.FA.Hydrate.Peq";
    /// <summary>
    /// Builds on the HydratePeq name with a suffix, so the two names must stay distinct if either
    /// is renamed.
    /// </summary>
    public const string HydratePeqByOstergaard = "PO.FA.Hydrate.Peq.ByOstergaard";
    /// <summary>
    /// The letter case of dT, MeOH and MEG is part of each name as written.
    /// </summary>
    public const string HydrateDt = "PO.FA.Hydrate.dT";
    public const string HydrateDtMeOH = "PO.FA.Hydrate.dT.MeOH";
    public const string HydrateDtMeg = "PO.FA.Hydrate.dT.MEG";
    public const string HydrateConc = "PO.FA.Hydrate.Conc";
    public const string HydrateConcMeOH = "PO.FA.Hydrate.Conc.MeOH";
    public const string HydrateConcMeg = "PO.FA.Hydrate.Conc.MEG";
    public const string HydrateDtSub = "PO.FA.Hydrate.dTsub";
    public const string HydrateQinjMeOH = "PO.FA.Hydrate.Qinj.MeOH";
    public const string HydrateQinjMeg = "PO.FA.Hydrate.Qinj.MEG";

    // Corrosion Functions
    public const string CorrosionCrCo2 = "PO.FA.Corrosion.CR.CO2";
    public const string CorrosionPpCo2 = "PO.FA.Corrosion.Pp.CO2";
    public const string CorrosionFugCo2 = "PO.FA.Corrosion.Fug.CO2";
    public const string CorrosionCrInh = "PO.FA.Corrosion.CR.Inh";
    public const string CorrosionCa = "PO.FA.Corrosion.CA";
    public const string CorrosionSeverity = "PO.FA.Corrosion.Severity";

    // Erosion Functions
    public const string ErosionVe = "PO.FA.Erosion.Ve";
    public const string ErosionRhoMix = "PO.FA.Erosion.RhoMix";
    public const string ErosionVmix = "PO.FA.Erosion.Vmix";
    public const string ErosionRatio = "PO.FA.Erosion.Ratio";
    public const string ErosionRisk = "PO.FA.Erosion.Risk";
    public const string ErosionCFactor = "PO.FA.Erosion.CFactor";
    public const string ErosionDmin = "PO.FA.Erosion.Dmin";
}
