/*
 * Holds the names of the PTA worksheet functions as string constants, each under the "PO.PTA."
 * prefix and grouped by family: ToDim, FromDim, PD, Pw and Horner. The Pw group equals the
 * UnicodeName strings written out in PwModelsFunctions. Those attributes don't refer to these
 * constants, so a rename has to be made in both places.
 */
namespace Mimebex.PO.Module.Udf.Category.PTA;

public static class PtaFunctionNames
{
    public const string ToDimPD = "PO.PTA.ToDim.PD";
    public const string ToDimtD = "PO.PTA.ToDim.tD";
    public const string ToDimrD = "PO.PTA.ToDim.rD";
    public const string ToDimLD = "PO.PTA.ToDim.LD";
    public const string ToDimCD = "PO.PTA.ToDim.CD";

    public const string FromDimdP = "PO.PTA.FromDim.dP";
    public const string FromDimt = "PO.PTA.FromDim.t";
    public const string FromDimr = "PO.PTA.FromDim.r";
    public const string FromDimL = "PO.PTA.FromDim.L";
    public const string FromDimC = "PO.PTA.FromDim.C";

    public const string PdLss = "PO.PTA.PD.LSS";
    public const string PdVW = "PO.PTA.PD.VW";
    public const string PdVWLinSealF = "PO.PTA.PD.VW.LinSealF";
    public const string PdVWLinConP = "PO.PTA.PD.VW.LinConP";
    public const string PdVWPerpSealF = "PO.PTA.PD.VW.PerpSealF";
    public const string PdVWPerpConP = "PO.PTA.PD.VW.PerpConP";
    public const string PdVWPerpMix = "PO.PTA.PD.VW.PerpMix";

    /// <summary>
    /// Each Pw constant matches one PwModelsFunctions method of the same name, and the suffix names
    /// the boundary object that method builds.
    /// </summary>
    public const string PwVW = "PO.PTA.Pw.VW";
    public const string PwVWLinSealF = "PO.PTA.Pw.VW.LinSealF";
    public const string PwVWLinConP = "PO.PTA.Pw.VW.LinConP";
    public const string PwVWPerpSealF = "PO.PTA.Pw.VW.PerpSealF";
    public const string PwVWPerpConP = "PO.PTA.Pw.VW.PerpConP";
    public const string PwVWPerpMix = "PO.PTA.Pw.VW.PerpMix";

    public const string HornerRatio = "PO.PTA.Horner.Ratio";
    public const string HornerK = "PO.PTA.Horner.k";
    public const string HornerS = "PO.PTA.Horner.S";
    public const string HornerPstar = "PO.PTA.Horner.Pstar";
}
