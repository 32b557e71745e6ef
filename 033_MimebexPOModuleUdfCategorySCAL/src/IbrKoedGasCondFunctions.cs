/*
 * Exposes the Ibrahim-Koederitz gas-condensate correlation as two spreadsheet functions. Each
 * builds an IbrKoedGasCondRelPerm from Sgc and Slc, then reads either the condensate or the gas
 * curve at gas saturation Sg. Slc is a single number for the sum of the critical liquid
 * saturations, so a worksheet adds those up before the call.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.SCAL.GasCondensate;


namespace Mimebex.PO.Module.Udf.Category.SCAL;

/// <summary>
/// Stateless; the pair shares only its argument order: Sg, then Sgc, then Slc.
/// </summary>
public static class IbrKoedGasCondFunctions
{
    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.GasCond.Krcg",
        Description = "Calculates condensate relative permeability in gas-condensate system using Ibrahim-Koederitz correlation, [fraction]."
    )]
    public static double KrcgIKGasCond(
            [ExcelUDFParameter(
                UnicodeName = "Sg",
                Description = "Gas saturation, [fraction]."
            )]
            double Sg,

            [ExcelUDFParameter(
                UnicodeName = "Sgc",
                Description = "Critical gas saturation, [fraction]."
            )]
            double Sgc,

            [ExcelUDFParameter(
                UnicodeName = "Slc",
                Description = "Total of critical liquid saturations present in the system, [fraction]."
            )]
            double Slc
    )
    {
        // Sgc and Slc fix the curve, and Sg is the value read per call.
        return new IbrKoedGasCondRelPerm(Sgc, Slc).Krcg(Sg);
    }

    /// <summary>
    /// Gas curve partner of KrcgIKGasCond, with the same inputs.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.GasCond.Krg",
        Description = "Calculates gas relative permeability in gas-condensate system using Ibrahim-Koederitz correlation, [fraction]."
    )]
    public static double KrgIKGasCond(
            [ExcelUDFParameter(
                UnicodeName = "Sg",
                Description = "Gas saturation, [fraction]."
            )]
            double Sg,

            [ExcelUDFParameter(
                UnicodeName = "Sgc",
                Description = "Critical gas saturation, [fraction]."
            )]
            double Sgc,

            [ExcelUDFParameter(
                UnicodeName = "Slc",
                Description = "Total of critical liquid saturations present in the system, [fraction]."
            )]
            double Slc
    )
    {
        // Same construction as the condensate curve, read with Krg.
        return new IbrKoedGasCondRelPerm(Sgc, Slc).Krg(Sg);
    }

}
