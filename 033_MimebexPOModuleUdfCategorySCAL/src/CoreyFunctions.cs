/*
 * Exposes Corey water-oil relative permeability as two spreadsheet functions. Each builds a
 * CoreyWaterOilRelPerm from six positional arguments and reads one curve at Sw. Each function
 * takes only its own curve's endpoint and exponent, so it fills the other curve's two slots with
 * the constants 1.0 and 2.0.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.SCAL.WaterOil;


namespace Mimebex.PO.Module.Udf.Category.SCAL;

public static class CoreyFunctions
{
    [ExcelUDF(
            UnicodeName = "PO.SCAL.Corey.Krow",
            Description = "Calculates Corey-type oil relative permeability, [fraction]."
    )]
    public static double KrowCorey(
        [ExcelUDFParameter(
            UnicodeName = "Sw",
            Description = "Water saturation, [fraction]."
        )]
        double Sw,

        [ExcelUDFParameter(
            UnicodeName = "Swi",
            Description = "Irreducible (minimal) water saturation, [fraction]."
        )]
        double Swi,

        [ExcelUDFParameter(
            UnicodeName = "Sorw",
            Description = "Residual (minimal) oil saturation after water flooding, [fraction]."
        )]
        double Sorw,

        [ExcelUDFParameter(
            UnicodeName = "Krow_Swi",
            Description = "End point of oil relative permeability, usually equals 1, [fraction]."
        )]
        double KrowSwi,

        [ExcelUDFParameter(
            UnicodeName = "No",
            Description = "Corey oil exponent, [dimensionless]."
            )]
        double No
    )
    {
        // The last two positions hold the water endpoint and exponent in KrwCorey. Here they get
        // the fixed values 1.0 and 2.0 because this function takes no water inputs.
        return new CoreyWaterOilRelPerm(Swi, Sorw, KrowSwi, No, 1.0, 2.0).Krow(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.Corey.Krw",
        Description = "Calculates Corey-type water relative permeability, [fraction]."
    )]
    public static double KrwCorey(
        [ExcelUDFParameter(
            UnicodeName = "Sw",
            Description = "Water saturation, [fraction]."
        )]
        double Sw,

        [ExcelUDFParameter(
            UnicodeName = "Swi",
            Description = "Irreducible (minimal) water saturation, [fraction]."
        )]
        double Swi,

        [ExcelUDFParameter(
            UnicodeName = "Sorw",
            Description = "Residual (minimal) oil saturation after water flooding, [fraction]."
        )]
        double Sorw,

        [ExcelUDFParameter(
            UnicodeName = "Krw_Sorw",
            Description = "End point of water relative permeability, [fraction]."
            )]
        double KrwSorw,

        [ExcelUDFParameter(
            UnicodeName = "Nw",
            Description = "Corey water exponent, [dimensionless]."
        )]
        double Nw
    )
    {
        // Mirror of KrowCorey: positions three and four, the oil endpoint and exponent, get 1.0
        // and 2.0, while KrwSorw and Nw fill the last two.
        return new CoreyWaterOilRelPerm(Swi, Sorw, 1.0, 2.0, KrwSorw, Nw).Krw(Sw);
    }
}
