/*
 * Holds the gas-lift worksheet function names as string constants. Each value equals a UnicodeName
 * written literally in an ExcelUDF attribute of the valve or injection functions, so renaming a
 * function means changing both places.
 */
namespace Mimebex.PO.Module.Udf.Category.GL;

public static class GlFunctionNames
{
    public const string ValveDomePressure = "PO.GL.Valve.Pdome";
    public const string ValveTestRackOpening = "PO.GL.Valve.TRO";
    public const string ValveClosingPressure = "PO.GL.Valve.Pvc";
    public const string ValveSpread = "PO.GL.Valve.Spread";
    public const string ValveThornhillCraver = "PO.GL.Valve.ThornhillCraver";
    public const string ValveProductionEffect = "PO.GL.Valve.PPE";

    public const string InjectionPressureAtDepth = "PO.GL.Inj.Pd";
    public const string InjectionGradient = "PO.GL.Inj.Grad";
    public const string InjectionGasVolume = "PO.GL.Inj.Qgi";
    public const string InjectionEfficiency = "PO.GL.Inj.Eff";

    /// <summary>
    /// These three names follow the injection group but still carry the PO.GL.Valve prefix.
    /// </summary>
    public const string ValveOpeningPressure = "PO.GL.Valve.Pvo";
    public const string ValveRequiredDomePressure = "PO.GL.Valve.Pd.Required";
    public const string ValveDomePressureSurface = "PO.GL.Valve.Pdome.Surface";
}
