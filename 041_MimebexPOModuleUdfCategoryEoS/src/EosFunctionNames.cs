/*
 * Holds the worksheet names under which the Equations-of-State functions are registered. Each name
 * joins the shared prefix with a dotted group and, for model-specific functions, a PR or SRK
 * suffix. The values are compile-time constants, so the ExcelUDF attributes in KijFunctions and
 * SaturationFunctions can use them directly as UnicodeName arguments.
 */
namespace Mimebex.PO.Module.Udf.Category.EoS;

/// <summary>Excel UDF names for the PO Equations-of-State function category.</summary>
public static class EosFunctionNames
{
    /// <summary>
    /// Every name below is built from this constant, so changing it renames every function in the
    /// category at once. The trailing dot separates the prefix from each group.
    /// </summary>
    public const string Prefix = "PO.EoS.";

    public const string Component_Props = Prefix + "Component.Props";
    /// <summary>Props for a single-carbon-number group.</summary>
    public const string SCN_Props = Prefix + "SCN.Props";
    /// <summary>Props for a pseudo-component cut.</summary>
    public const string Pseudo_Props = Prefix + "Pseudo.Props";
    public const string Component_List = Prefix + "Component.List";
    public const string Component_Exists = Prefix + "Component.Exists";
    public const string Mixture_Mw = Prefix + "Mixture.Mw";

    /// <summary>
    /// Each cubic model gets its own registered name rather than taking a model argument, and every
    /// property group below follows the same PR/SRK pairing.
    /// </summary>
    public const string Flash_PR = Prefix + "Flash.PR";
    public const string Flash_SRK = Prefix + "Flash.SRK";

    public const string Z_PR = Prefix + "Z.PR";
    public const string Z_SRK = Prefix + "Z.SRK";
    /// <summary>
    /// The registered text uses a short symbol that differs from the constant's name. For example,
    /// Density_PR registers as PO.EoS.Rho.PR, so search by the constant rather than by the text a
    /// user types.
    /// </summary>
    public const string Density_PR = Prefix + "Rho.PR";
    public const string Density_SRK = Prefix + "Rho.SRK";
    public const string MolarVolume_PR = Prefix + "Vm.PR";
    public const string MolarVolume_SRK = Prefix + "Vm.SRK";
    public const string FugacityCoeff_PR = Prefix + "Phi.PR";
    public const string FugacityCoeff_SRK = Prefix + "Phi.SRK";
    public const string Fugacity_PR = Prefix + "Fug.PR";
    public const string Fugacity_SRK = Prefix + "Fug.SRK";
    public const string KValues_PR = Prefix + "Ki.PR";
    public const string KValues_SRK = Prefix + "Ki.SRK";
    /// <summary>
    /// SaturationFunctions binds these eight names to bubble and dew pressure and temperature under
    /// each model.
    /// </summary>
    public const string BubbleP_PR = Prefix + "Pb.PR";
    public const string BubbleP_SRK = Prefix + "Pb.SRK";
    public const string DewP_PR = Prefix + "Pdew.PR";
    public const string DewP_SRK = Prefix + "Pdew.SRK";
    public const string BubbleT_PR = Prefix + "Tb.PR";
    public const string BubbleT_SRK = Prefix + "Tb.SRK";
    public const string DewT_PR = Prefix + "Tdew.PR";
    public const string DewT_SRK = Prefix + "Tdew.SRK";

    /// <summary>
    /// Both kij names are used by KijFunctions; the Matrix name covers all three correlations,
    /// chosen by a method argument.
    /// </summary>
    public const string Kij_ChuehPrausnitz = Prefix + "Kij.ChuehPrausnitz";
    public const string Kij_Matrix = Prefix + "Kij.Matrix";

    public const string Envelope_PR = Prefix + "Envelope.PR";
    public const string Envelope_SRK = Prefix + "Envelope.SRK";
}
