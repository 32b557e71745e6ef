/*
 * Exposes the LET water-oil relative permeability curves as two worksheet functions, each building
 * a fresh LetWaterOilRelPerm from its cell arguments and evaluating it once at the given Sw. No
 * state is kept between calls: the model is built and discarded on every evaluation, so the two
 * functions are independent and may be called in any order.
 */
using Mimebex.Engineering.SCAL.WaterOil;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.SCAL;

public static class LetTypeFunctions
{
    /// <summary>
    /// Registered under the same string as ScalFunctionNames.LetKrow, written here as a literal, so
    /// both must change together.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SCAL.LET.Krow", Description = "Calculates LET-type oil relative permeability, [fraction].")]
    public static double KrowLET(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")]
        double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")]
        double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")]
        double Sorw,
        [ExcelUDFParameter(UnicodeName = "Krow_Swi", Description = "End point of oil relative permeability, usually equals 1, [fraction].")]
        double KrowSwi,
        [ExcelUDFParameter(UnicodeName = "Lo", Description = "Empirical constant describes the lower part of the curve, [dimensionless].")]
        double Lo,
        [ExcelUDFParameter(UnicodeName = "Eo", Description = "Parameter E describes the position of the slope (or the elevation) of the curve, [dimensionless].")]
        double Eo,
        [ExcelUDFParameter(UnicodeName = "To", Description = "Empirical constant describes the upper part of the curve, [dimensionless].")]
        double To)
    {
        // The four trailing arguments fill the water-side parameter slots with 1, since this
        // function reads only Krow back from the model.
        BaseWaterOilRelPerm model = new LetWaterOilRelPerm(Swi, Sorw, KrowSwi, Lo, Eo, To, 1, 1, 1, 1);
        // Sw is passed straight to the model; this wrapper adds no range checks of its own, unlike
        // the Stone functions.
        return model.Krow(Sw);
    }

    /// <summary>
    /// Registered under the same string as ScalFunctionNames.LetKrw.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SCAL.LET.Krw", Description = "Calculates LET-type water relative permeability, [fraction].")]
    public static double KrwLET(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")]
        double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")]
        double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")]
        double Sorw,
        [ExcelUDFParameter(UnicodeName = "Krw_Sorw", Description = "End point of water relative permeability, [fraction].")]
        double KrwSorw,
        [ExcelUDFParameter(UnicodeName = "Lw", Description = "Empirical constant describes the lower part of the curve, [dimensionless].")]
        double Lw,
        [ExcelUDFParameter(UnicodeName = "Ew", Description = "Parameter E describes the position of the slope (or the elevation) of the curve, [dimensionless].")]
        double Ew,
        [ExcelUDFParameter(UnicodeName = "Tw", Description = "Empirical constant describes the upper part of the curve, [dimensionless].")]
        double Tw)
    {
        // Mirror of KrowLET: the oil-side slots are fixed at 1, the water-side slots take KrwSorw,
        // Lw, Ew and Tw, and Krw is read back.
        BaseWaterOilRelPerm model = new LetWaterOilRelPerm(Swi, Sorw, 1, 1, 1, 1, KrwSorw, Lw, Ew, Tw);
        return model.Krw(Sw);
    }
}
