/*
 * Collects the worksheet function names of the SCAL category as string constants, one per
 * function, each starting with the PO.SCAL prefix that ScalFunctionsModule reports as its
 * Category. The UDF attributes in LetTypeFunctions, RockFunctions and StoneFunctions spell the
 * same names as literals instead of referencing these constants. A renamed function therefore has
 * to be changed in both places to keep the two equal.
 */
namespace Mimebex.PO.Module.Udf.Category.SCAL;

/// <summary>
/// Canonical UnicodeNames for Special Core Analysis Lab (SCAL) worksheet functions.
/// Every UDF belongs to the PO.SCAL namespace.
/// </summary>
public static class ScalFunctionNames
{
    /// <summary>
    /// Names follow PO.SCAL, then the model, then optional rock, wettability or fluid-system
    /// segments, and finally the output quantity, such as Krow for oil relative permeability in a
    /// water-oil system.
    /// </summary>
    public const string CoreyKrow = "PO.SCAL.Corey.Krow";
    public const string CoreyKrw = "PO.SCAL.Corey.Krw";
    /// <summary>
    /// Matches the UnicodeName on LetTypeFunctions.KrowLET; the next constant matches KrwLET.
    /// </summary>
    public const string LetKrow = "PO.SCAL.LET.Krow";
    public const string LetKrw = "PO.SCAL.LET.Krw";
    /// <summary>
    /// The Honarpour and IK groups come in pairs, one name per phase for the same model, rock and
    /// system segments, so adding one phase without its partner breaks the pattern.
    /// </summary>
    public const string HonarpourSandWWKrow = "PO.SCAL.Honarpour.Sand.WW.Krow";
    public const string HonarpourSandWWKrw = "PO.SCAL.Honarpour.Sand.WW.Krw";
    public const string HonarpourSandIWKrow = "PO.SCAL.Honarpour.Sand.IW.Krow";
    public const string HonarpourSandIWKrw = "PO.SCAL.Honarpour.Sand.IW.Krw";
    public const string HonarpourCarbWWKrow = "PO.SCAL.Honarpour.Carb.WW.Krow";
    public const string HonarpourCarbWWKrw = "PO.SCAL.Honarpour.Carb.WW.Krw";
    public const string HonarpourCarbIWKrow = "PO.SCAL.Honarpour.Carb.IW.Krow";
    public const string HonarpourCarbIWKrw = "PO.SCAL.Honarpour.Carb.IW.Krw";
    public const string HonarpourSandGasOilKrog = "PO.SCAL.Honarpour.Sand.GasOil.Krog";
    public const string HonarpourSandGasOilKrg = "PO.SCAL.Honarpour.Sand.GasOil.Krg";
    public const string HonarpourCarbGasOilKrog = "PO.SCAL.Honarpour.Carb.GasOil.Krog";
    public const string HonarpourCarbGasOilKrg = "PO.SCAL.Honarpour.Carb.GasOil.Krg";
    public const string IkGasCondKrcg = "PO.SCAL.IK.GasCond.Krcg";
    public const string IkGasCondKrg = "PO.SCAL.IK.GasCond.Krg";
    public const string IkSandGasOilKrog = "PO.SCAL.IK.Sand.GasOil.Krog";
    public const string IkSandGasOilKrg = "PO.SCAL.IK.Sand.GasOil.Krg";
    public const string IkCarbGasOilKrog = "PO.SCAL.IK.Carb.GasOil.Krog";
    public const string IkCarbGasOilKrg = "PO.SCAL.IK.Carb.GasOil.Krg";
    public const string IkGasWatKrgw = "PO.SCAL.IK.GasWat.Krgw";
    public const string IkGasWatKrw = "PO.SCAL.IK.GasWat.Krw";
    public const string IkSandSWWKrow = "PO.SCAL.IK.Sand.SWW.Krow";
    public const string IkSandSWWKrw = "PO.SCAL.IK.Sand.SWW.Krw";
    public const string IkSandWWKrow = "PO.SCAL.IK.Sand.WW.Krow";
    public const string IkSandWWKrw = "PO.SCAL.IK.Sand.WW.Krw";
    public const string IkSandIWKrow = "PO.SCAL.IK.Sand.IW.Krow";
    public const string IkSandIWKrw = "PO.SCAL.IK.Sand.IW.Krw";
    public const string IkSandOWKrow = "PO.SCAL.IK.Sand.OW.Krow";
    public const string IkSandOWKrw = "PO.SCAL.IK.Sand.OW.Krw";
    public const string IkCarbSWWKrow = "PO.SCAL.IK.Carb.SWW.Krow";
    public const string IkCarbSWWKrw = "PO.SCAL.IK.Carb.SWW.Krw";
    public const string IkCarbWWKrow = "PO.SCAL.IK.Carb.WW.Krow";
    public const string IkCarbWWKrw = "PO.SCAL.IK.Carb.WW.Krw";
    public const string IkCarbIWKrow = "PO.SCAL.IK.Carb.IW.Krow";
    public const string IkCarbIWKrw = "PO.SCAL.IK.Carb.IW.Krw";
    public const string IkCarbOWKrow = "PO.SCAL.IK.Carb.OW.Krow";
    public const string IkCarbOWKrw = "PO.SCAL.IK.Carb.OW.Krw";
    /// <summary>
    /// Match the UnicodeNames on RockFunctions.CfNewmanS and CfNewmanL.
    /// </summary>
    public const string CfSandByNewman = "PO.SCAL.Cf.Sand.ByNewman";
    public const string CfLimeByNewman = "PO.SCAL.Cf.Lime.ByNewman";
    /// <summary>
    /// The six Stone names match the attributes in StoneFunctions; they carry no system segment,
    /// and those functions take both Sw and Sg.
    /// </summary>
    public const string StoneIKro = "PO.SCAL.Stone.I.Kro";
    public const string StoneIKrw = "PO.SCAL.Stone.I.Krw";
    public const string StoneIKrg = "PO.SCAL.Stone.I.Krg";
    public const string StoneIIKro = "PO.SCAL.Stone.II.Kro";
    public const string StoneIIKrw = "PO.SCAL.Stone.II.Krw";
    public const string StoneIIKrg = "PO.SCAL.Stone.II.Krg";
    /// <summary>
    /// Capillary-pressure names pair a Pc name with an Sw name, except Leverett, which pairs J with
    /// Pc.
    /// </summary>
    public const string BrooksCoreyPc = "PO.SCAL.BrooksCorey.Pc";
    public const string BrooksCoreySw = "PO.SCAL.BrooksCorey.Sw";
    public const string VanGenuchtenPc = "PO.SCAL.VanGenuchten.Pc";
    public const string VanGenuchtenSw = "PO.SCAL.VanGenuchten.Sw";
    public const string LeverettJ = "PO.SCAL.Leverett.J";
    public const string LeverettPc = "PO.SCAL.Leverett.Pc";
}
