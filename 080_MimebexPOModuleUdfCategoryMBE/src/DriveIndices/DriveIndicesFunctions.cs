/*
 * Exposes the material balance drive indices as spreadsheet functions, and each one forwards its
 * doubles to DriveIndexCalculator, which does the arithmetic. No state is kept between calls. By
 * the registered descriptions, each index divides one energy term by the underground withdrawal F.
 * The Eo, Eg, Efw and F inputs match, by name and unit, the outputs of the expansion and
 * withdrawal functions. CalculateAll returns all four indices and their sum together, so a sheet
 * can check that they add up to about 1.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.MBE.DriveIndices;

namespace Mimebex.PO.Module.Udf.Category.MBE.DriveIndices;

public static class DriveIndicesFunctions
{
    /// <summary>
    /// By the stated formula, N = 1,000,000 STB, Eo = 0.05 bbl/STB and F = 170,000 bbl give 50,000
    /// / 170,000 ≈ 0.294.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Drives.DDI", Description = "Calculates Depletion Drive Index (DDI), [fraction]. DDI = N*Eo / F.")]
    [Memoized]
    public static double DDI(
        [ExcelUDFParameter(UnicodeName = "N", Description = "Original oil in place, [STB].")] double N,
        [ExcelUDFParameter(UnicodeName = "Eo", Description = "Oil expansion term, [bbl/STB].")] double Eo,
        [ExcelUDFParameter(UnicodeName = "F", Description = "Underground withdrawal, [bbl].")] double F)
        => DriveIndexCalculator.DDI(N, Eo, F);

    /// <summary>
    /// Eg is per STB of oil, so m and N turn it into barrels. N = 1,000,000, m = 0.2, Eg = 0.25 and
    /// F = 170,000 give 50,000 / 170,000 ≈ 0.294.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Drives.GDI", Description = "Calculates Gas Cap Drive Index (GDI), [fraction]. GDI = N*m*Eg / F.")]
    [Memoized]
    public static double GDI(
        [ExcelUDFParameter(UnicodeName = "N", Description = "Original oil in place, [STB].")] double N,
        [ExcelUDFParameter(UnicodeName = "m", Description = "Gas cap ratio = GBgi / NBoi.")] double m,
        [ExcelUDFParameter(UnicodeName = "Eg", Description = "Gas cap expansion term, [bbl/STB].")] double Eg,
        [ExcelUDFParameter(UnicodeName = "F", Description = "Underground withdrawal, [bbl].")] double F)
        => DriveIndexCalculator.GDI(N, m, Eg, F);

    [ExcelUDF(UnicodeName = "PO.MBE.Drives.WDI", Description = "Calculates Water Drive Index (WDI), [fraction]. WDI = We / F.")]
    [Memoized]
    public static double WDI(
        [ExcelUDFParameter(UnicodeName = "We", Description = "Cumulative water influx, [bbl].")] double We,
        [ExcelUDFParameter(UnicodeName = "F", Description = "Underground withdrawal, [bbl].")] double F)
        => DriveIndexCalculator.WDI(We, F);

    [ExcelUDF(UnicodeName = "PO.MBE.Drives.CDI", Description = "Calculates Compressibility Drive Index (CDI), [fraction]. CDI = N*Efw / F.")]
    [Memoized]
    public static double CDI(
        [ExcelUDFParameter(UnicodeName = "N", Description = "Original oil in place, [STB].")] double N,
        [ExcelUDFParameter(UnicodeName = "Efw", Description = "Formation/water expansion term, [bbl/STB].")] double Efw,
        [ExcelUDFParameter(UnicodeName = "F", Description = "Underground withdrawal, [bbl].")] double F)
        => DriveIndexCalculator.CDI(N, Efw, F);

    /// <summary>
    /// With N = 1,000,000, Eo = 0.05, m = 0.2, Eg = 0.25, Efw = 0.005, We = 65,000 and F = 170,000,
    /// the indices are about 0.294, 0.294, 0.382 and 0.029, and the sum is 1.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Drives.All", Description = "Calculates all drive indices. Returns a column (DDI, GDI, WDI, CDI, Sum). Sum should be ~1.")]
    [Memoized]
    public static double[] CalculateAll(
        [ExcelUDFParameter(UnicodeName = "N", Description = "Original oil in place, [STB].")] double N,
        [ExcelUDFParameter(UnicodeName = "Eo", Description = "Oil expansion term, [bbl/STB].")] double Eo,
        [ExcelUDFParameter(UnicodeName = "m", Description = "Gas cap ratio = GBgi / NBoi.")] double m,
        [ExcelUDFParameter(UnicodeName = "Eg", Description = "Gas cap expansion term, [bbl/STB].")] double Eg,
        [ExcelUDFParameter(UnicodeName = "Efw", Description = "Formation/water expansion term, [bbl/STB].")] double Efw,
        [ExcelUDFParameter(UnicodeName = "We", Description = "Cumulative water influx, [bbl].")] double We,
        [ExcelUDFParameter(UnicodeName = "F", Description = "Underground withdrawal, [bbl].")] double F)
    {
        var result = DriveIndexCalculator.CalculateAll(N, Eo, m, Eg, Efw, We, F);
        // A sheet reads these cells by position in the order DDI, GDI, WDI, CDI, Sum, which the
        // description states, so reordering them here mislabels every caller's results.
        return [result.DDI, result.GDI, result.WDI, result.CDI, result.Sum];
    }
}
